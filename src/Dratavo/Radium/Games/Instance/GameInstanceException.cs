using System;

namespace Dratavo.Radium.Games.Instance
{
    /// <summary>
    /// Base of the errors about one game instance.
    /// </summary>
    public class GameInstanceException : Exception
    {
        public GameInstanceException(string message) : base(message) { }
    }
}
