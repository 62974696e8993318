using System;

namespace Dratavo.Radium.Overlay.Exceptions
{
    /// <summary>
    /// Exception to be thrown when the game has crashed. This should be caught and used to relaunch the game in that instance.
    /// </summary>
    public class GameCrashException : Exception
    {
        public GameCrashException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Exception to be thrown when the overlay has crashed. 
    /// </summary>
    public class OverlayCrashException : Exception
    {
        public OverlayCrashException(string message)
			: base(message)
        {
        }
    }

	/// <summary>
	/// Exception to be thrown when the game has exited. 
	/// </summary>
	public class GameExitException : Exception
	{
		public GameExitException(string message)
			: base(message)
		{
		}
	}
}
