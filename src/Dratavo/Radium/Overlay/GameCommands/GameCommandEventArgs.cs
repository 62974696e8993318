/*
 * Carries one command received from a game, together with the game ID and the source file path.
 * Dispatch raises the static Received event, or queues the args when nobody is subscribed.
 * ProcessQueue replays the queued args once a subscriber exists, so a listener that subscribes
 * late should call it afterwards.
 */
using System;
using System.Collections.Concurrent;
using Dratavo.Logging;

namespace Dratavo.Radium.Overlay.GameCommands
{
    public class GameCommandEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Gets the source game id.
        /// </summary>
        public int GameID { get; private set; }

        public T Command { get; private set; }

        public string Path { get; private set; }

        public GameCommandEventArgs(int gameID, T command, string path)
        {
            GameID = gameID;
            Command = command;
            Path = path;
        }

        /// <summary>
        /// Raised when a new command has been received from a game 
        /// </summary>
        public static event EventHandler<GameCommandEventArgs<T>> Received;

	    /// <summary>
	    /// Static members of a generic type are separate for each T. Each command type therefore
	    /// has its own Received event and its own queue.
	    /// </summary>
	    private static readonly ConcurrentQueue<GameCommandEventArgs<T>> WaitingEvents = new ConcurrentQueue<GameCommandEventArgs<T>>();

		internal void Dispatch()
        {
            try
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot make it null.
                var handler = Received;
                if (handler != null)
                {
                    handler.Invoke(null, this);
                }
                else
                {
                    // No listener yet, so queue this until one subscribes
                    WaitingEvents.Enqueue(this);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

	    public static void ProcessQueue()
	    {
			// If there is still no subscriber, nothing is dequeued and the queued args stay where
			// they are.
			var received = Received;
			if (received != null)
			{
				GameCommandEventArgs<T> args;
				// Drains the queue in first-in, first-out order. Each call has its own try, so one
				// failing handler does not stop the rest.
				while (WaitingEvents.TryDequeue(out args))
				{
					try
					{
						received(null, args);
					}
					catch (Exception exception)
					{
						Logger.Error(exception);
					}
				}
			}
	    }
    }
}
