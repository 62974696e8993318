/*
 * Collects the reasons for a change to a modpack instance, along with optional notes. The
 * two-argument constructor seeds one reason and adds the note only when it is non-empty, so Info
 * can hold fewer entries than Reason.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using System.Collections.Generic;

namespace Dratavo.Radium.Modpacks
{
  /// <summary>
  /// An object containing information on what changed in a modpack.
  /// </summary>
  public class ModpackInstanceChangesInfo
  {
    public ModpackInstanceChangesInfo(GameInstancesChangedReason reason, string info)
    : this()
    {
      this.Reason.Add(reason);
      if (!string.IsNullOrEmpty(info))
      {
        this.Info.Add(info);
      }
    }

    public ModpackInstanceChangesInfo()
    {
      this.Reason = new List<GameInstancesChangedReason>();
      this.Info = new List<string>();
    }

    public List<GameInstancesChangedReason> Reason { get; private set; }
    public List<string> Info { get; private set; }
  }
}
