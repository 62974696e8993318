/*
 * Tails files matching a filter and passes each batch of newly appended complete lines to the
 * Changed handlers. Files maps each path to a LogFile, which keeps the byte offset already read
 * and any partial last line between calls. DoUpdate resets that state on create or delete events.
 * On change events it reads from the stored offset, decodes the bytes as UTF-8 and splits the text
 * into lines. The constructor processes existing files before it enables watcher events.
 */
using Dratavo.Common.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Text;

namespace Dratavo.Radium.Overlay {
    public class LogFileWatcher : BaseFileWatcher {
        public delegate void LogFileEventHandler(String filename, List<String> lines);

        public class LogFile {
            public Int32 NormalBufferSize;
            public Int32 MaxBufferSize;

            /// <summary>
            /// currentAddr is the offset of the next unread byte; builder holds the text after the
            /// last line break that has not been returned yet.
            /// </summary>
            private Int64         currentAddr;
            private StringBuilder builder;
            private String        filename;
            private Byte[]        buffer;

            public LogFile(String filename) {
                NormalBufferSize = 1 * 1024 * 1024;
                MaxBufferSize    = 16 * 1024 * 1024;
                builder          = new StringBuilder();
                this.filename    = filename;
                buffer           = new Byte[NormalBufferSize];
            }

            public void Reset() {
                currentAddr = 0;
                builder     = new StringBuilder();
            }

            public List<String> GetNewLines() {
                Int64    length = new FileInfo(filename).Length;
                if (length < currentAddr) {
                    Reset();
                }
                // Reads at most MaxBufferSize per call; the rest is picked up on the next change.
                // A file shorter than currentAddr was truncated, so reading restarts from zero.
                Int32    amt    = Math.Min(MaxBufferSize, (Int32)(length - currentAddr));
                Int32    read   = 0;
                Stream   reader = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                List<String> lines;

                reader.Position = currentAddr;

                // A read of up to 1 MB uses the shared buffer; a 3 MB backlog gets a temporary 3
                // MB array instead.
                Byte[] lbuff = buffer;
                if (amt > lbuff.Length) {
                    lbuff = new Byte[amt];
                }

                // Read may return fewer bytes than requested, so this loops; a zero return ends it
                // early, and only the bytes actually read advance currentAddr.
                while (read < amt) {
                    var readAmt = reader.Read(lbuff, read, amt - read);
                    if (readAmt <= 0) {
                        break;
                    }

                    read += readAmt;
                }
                reader.Close();

                currentAddr += read;
                lines        = ProcessResult(lbuff, read);
                return lines;
            }

            /// <summary>
            /// Appends the decoded text to the pending text and cuts it at the last CR or LF; the
            /// tail stays pending. Example: pending "ab" plus new "c\nde" gives "abc\nde", so loc
            /// is 3, pending becomes "de" and the lines are ["abc"].
            /// </summary>
            private List<String> ProcessResult(Byte[] buff, Int32 amt) {
                String  result;
                Int32   loc;

                builder.Append(System.Text.Encoding.UTF8.GetString(buff, 0, amt));
                result = builder.ToString();

                loc = result.LastIndexOfAny(new [] { '\r', '\n' });
                if (loc == -1) {
                    return new List<String>();
                }

                builder = new StringBuilder(result.Substring(loc +1));
                result  = result.Substring(0, loc + 1);

                // Folding CRLF and LFCR to LF and then dropping one trailing break stops Split
                // from returning an empty last entry: "a\r\nb\r\n" becomes "a\nb", which gives
                // ["a","b"].
                result = result.Replace("\r\n", "\n").Replace("\n\r", "\n");
                if (result.EndsWith("\n")) {
                    result = result.Substring(0, result.Length-1);
                }
                if (result.EndsWith("\r")) {
                    result = result.Substring(0, result.Length-1);
                }
                return result.Split(new [] { '\r', '\n' }).ToList();
            }
        }

        private Dictionary<String, LogFile> Files;


        public event LogFileEventHandler Changed;

        public LogFileWatcher(String path, String filter, LogFileEventHandler callback, SearchOption searchOption = SearchOption.TopDirectoryOnly) : base(path, filter, searchOption, WatcherChangeTypes.Created | WatcherChangeTypes.Deleted | WatcherChangeTypes.Changed) {
            Files    = new Dictionary<String, LogFile>();
            Silent   = true;
            Changed += callback;

            if (Watcher.Path != null) {
                foreach (String file in Directory.GetFiles(Watcher.Path, filter, searchOption)) {
                    // A null argument makes DoUpdate treat the file as changed, so its existing
                    // content is read.
                    TriggerUpdate(file, null);
                }

                Watcher.EnableRaisingEvents = true;
            }
        }

        protected override void DoUpdate(String filename, FileSystemEventArgs e) {
            if (e == null) {
                e = new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(filename), Path.GetFileName(filename));
            }

            if (!Files.ContainsKey(filename)) {
                Files.Add(filename, new LogFile(filename));
            }

            LogFile file = Files[filename];

            // A created or deleted file restarts at offset zero with no pending text; lines are
            // read only when the Changed flag is set.
            if (e.ChangeType.HasFlag(WatcherChangeTypes.Created) || e.ChangeType.HasFlag(WatcherChangeTypes.Deleted)) {
                file.Reset();
            }

            if (e.ChangeType.HasFlag(WatcherChangeTypes.Changed)) {
                var result = file.GetNewLines();

                // Handlers are called even when no complete line arrived, with an empty list.
                Changed(filename, result);
            }
        }
    }
}
