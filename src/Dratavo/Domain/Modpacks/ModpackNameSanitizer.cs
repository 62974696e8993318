/*
 * Routes modpack name sanitizing to a per-game sanitizer chosen by GameId, and returns the name
 * unchanged for a game with none registered.
 */
namespace Dratavo.Domain.Modpacks
{
  using System.Collections.Generic;
  using System.Linq;
  using Dratavo.Domain.Games;
  using Dratavo.Logging;

  public class ModpackNameSanitizer : IModpackNameSanitizer
  {
    public ModpackNameSanitizer(IEnumerable<IConcreteModpackNameSanitizer> concreteModpackNameSanitizers)
    {
      // ToDictionary throws if two sanitizers share a GameId.
      this._concreteModpackNameSanitizer = concreteModpackNameSanitizers.ToDictionary(item => item.GameId);
    }

    public string Sanitize(GameId gameId, string name)
    {
      if (!this._concreteModpackNameSanitizer.TryGetValue(gameId, out var sanitizer))
      {
        // With no sanitizer for this game, the name passes through as given, even when null.
        return name;
      }
      return sanitizer.Sanitize(name);
    }

    private readonly Dictionary<GameId, IConcreteModpackNameSanitizer> _concreteModpackNameSanitizer;
  }
}
