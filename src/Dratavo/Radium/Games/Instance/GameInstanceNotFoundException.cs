namespace Dratavo.Radium.Games.Instance
{
    /// <summary>
    /// Raised when no game instance has the given id; the message carries the id.
    /// </summary>
    public class GameInstanceNotFoundException : GameInstanceException
    {
        public GameInstanceNotFoundException(string id) : base("Game instance " + id + " was not found") { }
    }
}
