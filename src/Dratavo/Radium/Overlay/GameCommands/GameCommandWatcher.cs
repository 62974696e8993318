/*
 * Watches one JSON file that a game process writes. Each change is turned into a T and dispatched
 * as GameCommandEventArgs with the game ID. Repeated identical content is ignored.
 */
using System;
using System.IO;
using Dratavo.Common;
using Dratavo.Common.IO;
using Newtonsoft.Json;

namespace Dratavo.Radium.Overlay.GameCommands
{
    public sealed class GameCommandWatcher<T> : BaseGameCommandWatcher where T : class
    {
		// This member variable stores the game id for the command source           
		private readonly int m_GameID;

	    // This member variable stores the text from the last update that we received.  Used to throw away duplicate updates.
	    private string m_LastJson;

        public GameCommandWatcher(int gameID, ProcessEx p, string path, string fileName)
            : base(path, fileName)
        {
	        m_GameID = gameID;
            // Registers the game's process ID with the base watcher before events are enabled.
            Add(p.Id);
            Watcher.EnableRaisingEvents = true;

            var file = new FileInfo(Path.Combine(path, fileName));
            if (file.Exists)
            {
                // This handles a command written before watching began. The file is read only if
                // it was written at or after the process start, both compared in UTC. For example,
                // a write at 10:00 UTC with a process start at 10:05 UTC is treated as stale and
                // skipped.
                if (file.LastWriteTimeUtc >= p.StartTime.ToUniversalTime())
                {
                    Logger.Info("Updating file as we received a dirty read: " + file, null);
                    this.DoUpdate(file.FullName, null);
                }   
            }
        }

        protected override void DoUpdate(string filename, FileSystemEventArgs e)
        {
            // The read happens outside the try, so a failed read propagates to the caller. Only
            // the compare, parse and dispatch steps are caught.
            var text = FileEx.ReadAllText(filename);
            try
            {
                if (m_LastJson == text)
                {
                    return;
                }

                // The text is recorded before parsing, so the same malformed content is not parsed
                // and logged again on the next change event.
                m_LastJson = text;

                var data = JsonConvert.DeserializeObject<T>(text);
                // JSON that parses to null, such as the literal null, is logged and dropped
                // without dispatching anything.
                if ((object) data == null)
                {
                    Logger.Info("Result is null after update", null);
                    return;
                }

                Logger.Info("Dispatching game command {0}", data);
                new GameCommandEventArgs<T>(m_GameID, data, filename).Dispatch();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error: Unable to process json {0}", text);
            }
        }
    }
}
