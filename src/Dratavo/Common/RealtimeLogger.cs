/*
 * Appends timestamped, level-tagged lines to one text file. On construction it creates the folder
 * and file, or, if the file exists, adds three blank lines to separate this session from earlier
 * output. Every level method funnels into the private Log, which reopens the file in append mode
 * per message, so nothing stays buffered between lines. A one-slot semaphore keeps threads from
 * writing together, but after 100 ms the write goes ahead without it, and any error is swallowed.
 */
using System;
using System.IO;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Common
{
    internal class RealtimeLogger
    {
        private readonly string _folderPath;
        private readonly string _fileName;
        private readonly string _fullFilePath;
        /// <summary>
        /// One slot, free at start; unnamed, so it only coordinates callers of this instance.
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore( 1, 1 );

        /// <summary>
        /// Throws ArgumentException for a null or empty folder or file name before touching the
        /// disk.
        /// </summary>
        public RealtimeLogger( string folderPath, string fileName )
        {
            if( folderPath.IsNullOrEmpty() )
            {
                throw new ArgumentException( "folderPath cannot be null or empty!" );
            }

            if( fileName.IsNullOrEmpty() )
            {
                throw new ArgumentException( "fileName cannot be null or empty!" );
            }

            _folderPath = folderPath;
            _fileName = fileName;
            _fullFilePath = Path.Combine( _folderPath, _fileName );

            if( !Directory.Exists( _folderPath ) )
            {
                Directory.CreateDirectory( _folderPath );
            }

            if( !File.Exists( _fullFilePath ) )
            {
                // Creates the file empty and closes it at once so later appends can open it.
                using( File.CreateText( _fullFilePath ) ) { }
            }
            else
            {
                using( var sw = File.AppendText( _fullFilePath ) )
                {
                    // Three blank lines mark where this session's output begins.
                    for( int i = 0; i < 3; i ++ )
                    {
                        sw.WriteLine();
                    }
                }
            }

        }

        public void Info( string logMessage, params object[] args )
        {
            Log( "Info", logMessage, args );
        }

        public void Debug( string logMessage, params object[] args )
        {
            Log( "Debug", logMessage, args );
        }

        public void Warn( string logMessage, params object[] args )
        {
            Log( "Warn", logMessage, args );
        }

        public void Error( Exception ex, string logMessage, params object[] args )
        {
            logMessage += Environment.NewLine + ex.CompleteDetails();

            Error( logMessage, args );
        }

        public void Error( string logMessage, params object[] args )
        {
            Log( "Error", logMessage, args );
        }

        public void Fatal( Exception ex, string logMessage, params object[] args )
        {
            logMessage += Environment.NewLine + ex.CompleteDetails();

            Fatal( logMessage, args );
        }

        public void Fatal( string logMessage, params object[] args )
        {
            Log( "Fatal", logMessage, args );
        }

        /// <summary>
        /// The tag is level.ToString(), so it reads the same as the string-tagged methods only when
        /// the names match.
        /// </summary>
        public void Log( LogLevel level, string message, params object[] args )
        {
            Log( level.ToString(), message, args );
        }

        /// <summary>
        /// Produces lines like "[yyyy-MM-dd HH:mm:ss.fff - Warn] disk low", the timestamp in UTC.
        /// </summary>
        void Log( string type, string logMessage, params object[] args )
        {
            bool hasLock = false;
            try
            {
                hasLock = _semaphore.WaitOne( 100 );
                var log = "[{0} - {1}] ".FormatWith( DateTime.UtcNow.ToString( "yyyy-MM-dd HH:mm:ss.fff" ), type );
                using( var sw = File.AppendText( _fullFilePath ) )
                {
                    // Without args the message is written as is, so braces need no escaping; with
                    // args it is a composite format string where {0} takes args[0].
                    if( args.Length == 0 )
                    {
                        sw.WriteLine( log + logMessage );
                    }
                    else
                    {
                        sw.WriteLine( log + logMessage, args );
                    }
                }
            }
            catch
            {
                //it's okay, we're going to just ignore the error silently
            }
            finally
            {
                // Released only when acquired, since releasing a one-slot semaphore that is
                // already free throws SemaphoreFullException.
                if( hasLock )
                {
                    _semaphore.Release();
                }
            }
        }
    }
}
