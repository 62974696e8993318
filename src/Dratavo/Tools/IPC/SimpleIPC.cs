/*
 * Connects two processes over a named FIFO under /tmp, whose name ends in a shared key, and
 * carries length-prefixed UTF-16 strings over it. The server creates the FIFO and opens its read
 * end without blocking, and it may start the client program with the key as the last argument. The
 * client polls until it can open the write end, then sends a one-byte handshake that the server's
 * polling loop waits for. Both sides then switch to blocking I/O. Data flows one way, from client
 * to server, because the server holds only a read descriptor and the client only a write
 * descriptor.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using Mono.Posix;
using Mono.Unix;
using Mono.Unix.Native;
using Syscall = Mono.Unix.Native.Syscall;
using OpenFlags = Mono.Unix.Native.OpenFlags;

namespace Dratavo.Tools.IPC
{
    public enum IPCType : int
    {
        Server = 1,
        Client = 2,
    }

    public class SimpleIPC : IDisposable
    {
        /// <summary>
        /// Wraps a raw file descriptor as a Stream. Each Read and Write pins the managed array so
        /// the native call can use its address, and unpins it right after.
        /// </summary>
        private class PosixPipeStream: Stream
        {
            private int _fd = 0;

            public PosixPipeStream(int fd)
            {
                _fd = fd;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override long Position { get { return 0; } set { } }
            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new Exception("Seek() not implemented");
            }
            public override long Length { get { return 0; } }
            public override void Flush()
            {
                return;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                GCHandle bufhandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                IntPtr baddr = bufhandle.AddrOfPinnedObject();
                // The syscall result is returned as is. With O_NONBLOCK still set, a FIFO read
                // gives 0 when no writer is open.
                int ret = (int)Syscall.read(_fd, baddr + offset, (ulong)count);
                bufhandle.Free();
                return ret;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                GCHandle bufhandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                IntPtr baddr = bufhandle.AddrOfPinnedObject();
                int ret = (int)Syscall.write(_fd, baddr + offset, (ulong)count);
                bufhandle.Free();
                // A short write is treated as an error rather than retried.
                if (ret != count) throw new Exception("Write count != ret");
            }

            public override void SetLength(long value)
            {
                throw new Exception("SetLength() not implemented");
            }

            protected override void Dispose(bool disposing)
            {
            }
            /// <summary>
            /// Setting _fd to -1 makes a second Close a no-op. SimpleIPC.Dispose relies on this,
            /// because Stream.Dispose() calls Close() again after it has already been called.
            /// </summary>
            public override void Close()
            {
                if (_fd == -1) return;
                Syscall.close(_fd);
                _fd = -1;
            }
            public virtual FileInfo FileInfo()
            {
                throw new Exception("FileInfo() not implemented");
            }

            /// <summary>
            /// Client half of the handshake: it writes the byte 1 that WaitConnect looks for. On
            /// failure the caller disposes the stream and retries.
            /// </summary>
            public bool Connect()
            {
                byte[] buf = new byte[1] { 1 };
                GCHandle bufhandle = GCHandle.Alloc(buf, GCHandleType.Pinned);
                IntPtr baddr = bufhandle.AddrOfPinnedObject();
                int ret = (int)Syscall.write(_fd, baddr, 1);
                bufhandle.Free();
                if (ret != 1) return false;

                // Remove non-blocking modifier
                int fcon = Syscall.fcntl(_fd, FcntlCommand.F_GETFL);
                // Clearing the native O_NONBLOCK bit makes the later BinaryWriter writes block
                // until the reader drains the pipe.
                fcon = fcon & ~FCNTL_O_NONBLOCK;
                Syscall.fcntl(_fd, FcntlCommand.F_SETFL, fcon);
                return true;
            }

            /// <summary>
            /// Server half of the handshake. It is called repeatedly and returns false while the
            /// nonblocking read finds no data or no writer.
            /// </summary>
            public bool WaitConnect()
            {
                byte[] buf = new byte[1];
                GCHandle bufhandle = GCHandle.Alloc(buf, GCHandleType.Pinned);
                IntPtr baddr = bufhandle.AddrOfPinnedObject();
                int ret = (int)Syscall.read(_fd, baddr, 1);
                bufhandle.Free();
                if (ret != 1) return false;
                // A zero byte does not count as a handshake. Only a nonzero first byte connects.
                if (buf[0] == 0) return false;

                // Remove non-blocking modifier
                int fcon = Syscall.fcntl(_fd, FcntlCommand.F_GETFL);
                fcon = fcon & ~FCNTL_O_NONBLOCK;
                Syscall.fcntl(_fd, FcntlCommand.F_SETFL, fcon);
                return true;
            }
        }

        private string _pipekey;
        private string _pipename;
        private PosixPipeStream _pipeserver = null;
        private PosixPipeStream _pipeclient = null;
        /// <summary>
        /// The server instance exposes its read end and the client instance its write end. The
        /// client's stream stays null until WaitForServer succeeds.
        /// </summary>
        private Stream Pipe { get { if (_pipeserver!=null) return _pipeserver as Stream; else return _pipeclient as Stream; } }
        private BinaryReader _br = null;
        private BinaryWriter _bw = null;
        /// <summary>
        /// The reader and writer are created once, on first access, and stay bound to whichever
        /// stream existed at that moment. For this reason they should only be used after Wait
        /// succeeds.
        /// </summary>
        public BinaryReader br { get { if (_br==null) _br = new BinaryReader(Pipe); return _br; } }
        public BinaryWriter bw { get { if (_bw==null) _bw = new BinaryWriter(Pipe); return _bw; } }

        public void WriteString(string s)
        {
            // The prefix counts bytes, not characters. For example, "hi" becomes 4 UTF-16LE bytes
            // written after the Int32 value 4.
            byte[] buf = System.Text.Encoding.Unicode.GetBytes(s);
            bw.Write(buf.Length);
            bw.Write(buf);
        }
        public string ReadString()
        {
            int buflen = br.ReadInt32();
            if (buflen < 0) throw new InvalidDataException("Negative string length read from pipe");
            // Read in chunks so memory grows only with the data actually received
            byte[] chunk = new byte[Math.Min(buflen, 4096)];
            using (MemoryStream ms = new MemoryStream(chunk.Length))
            {
                int remaining = buflen;
                while (remaining > 0)
                {
                    byte[] part = br.ReadBytes(Math.Min(remaining, chunk.Length));
                    // An empty result means the writer closed. The bytes received so far are
                    // decoded and returned.
                    if (part.Length == 0) break;
                    ms.Write(part, 0, part.Length);
                    remaining -= part.Length;
                }
                return System.Text.Encoding.Unicode.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        // So they can be using() 'd
        public void Dispose()
        {
            if (_pipeserver!=null) { _pipeserver.Close(); _pipeserver.Dispose(); }
            if (_pipeclient!=null) { _pipeclient.Close(); _pipeclient.Dispose(); }
        }

        private bool _failed = false;

        public SimpleIPC(IPCType type, string pipekey=null, string clientexe=null, string args=null)
        {
            // With no key given, two GUIDs in "N" format give 64 hex characters. The server passes
            // the key to the client, and a client must be built with that same key to reach the
            // same FIFO.
            _pipekey = pipekey!=null?pipekey:( Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") );
            _pipename = "/tmp/DratavoIPCPipe-"+_pipekey;
            if (type==IPCType.Server)
            {
                Server();
                if (clientexe!=null)
                {
                    // LaunchClientApp rethrows on failure after setting _failed, so the exception
                    // leaves the constructor.
                    if (!LaunchClientApp(clientexe, args))
                    {
                        _failed = true;
                    }
                }
            }
            else if (type==IPCType.Client)
            {
                Client();
            }
        }

        /// <summary>
        /// Client mode opens nothing at construction. The write end is opened later by
        /// WaitForServer.
        /// </summary>
        public void Client()
        {
            _pipeclient = null;
        }

        public bool LaunchClientApp(string exename, string args = null)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo pinfo = new System.Diagnostics.ProcessStartInfo(
                    exename,
                    (args != null ? args + " " : "") + _pipekey
                );
                pinfo.CreateNoWindow                    = true;
                pinfo.WindowStyle                       = System.Diagnostics.ProcessWindowStyle.Hidden;
                System.Diagnostics.Process p            = System.Diagnostics.Process.Start(pinfo);
                if (p.Id==0) { throw new Exception("Process.Start returned a Process with Id 0"); }
                return true;
            }
            catch
            {
                _failed = true;
                throw;
            }
        }

        public void Server()
        {
            // The mode 0600 limits the FIFO to the owning user.
            // A FIFO left at the path by this user (a restart with the same key) is reused; any
            // other file there is refused.
            Mono.Unix.Native.Stat st;
            if (Syscall.mkfifo(_pipename, FilePermissions.S_IRUSR | FilePermissions.S_IWUSR) != 0
                && (Stdlib.GetLastError() != Errno.EEXIST || Syscall.lstat(_pipename, out st) != 0
                    || (st.st_mode & FilePermissions.S_IFMT) != FilePermissions.S_IFIFO || st.st_uid != Syscall.getuid()))
                throw new Exception("error: mkfifo() failed for "+_pipename);
            // Opening a FIFO read-only with O_NONBLOCK succeeds even when no writer exists yet, so
            // the server can be ready before the client starts.
            int fdsr        = Syscall.open(_pipename, OpenFlags.O_RDONLY | OpenFlags.O_NONBLOCK);
            if (fdsr==-1) throw new Exception("error: read pipe open() returned "+fdsr.ToString());
            _pipeserver     = new PosixPipeStream(fdsr);
        }

        public bool WaitForServer(int timeout=30000)
        {
            if (_failed) return false;
            try
            {
                while (true)
                {
                    // A nonblocking write-only open of a FIFO fails while no reader has it open,
                    // so the loop keeps retrying until the server has called Server().
                    int conn = Syscall.open(_pipename, OpenFlags.O_WRONLY | OpenFlags.O_NONBLOCK);
                    if (conn != -1)
                    {
                        _pipeclient = new PosixPipeStream(conn);
                        if (_pipeclient.Connect())
                        {
                            break;
                        }
                        _pipeclient.Dispose();
                        _pipeclient = null;
                    }
                    // Each failed attempt costs 100 ms of budget. With a timeout of 30000 there
                    // are at most 300 attempts and 299 sleeps.
                    timeout -= 100;
                    if (timeout<=0) return false;
                    Thread.Sleep(100);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool WaitForClient(int timeout=60000)
        {
            if (_failed) return false;
            while (true)
            {
                // _pipeserver is set only by Server(), so this path expects a server instance.
                if (_pipeserver.WaitConnect())
                {
                    return true;
                } 
                timeout -= 100;
                if (timeout<=0) break;
                Thread.Sleep(100);
            }
            return false;			
        }
        /// <summary>
        /// The role is chosen by which stream exists. The default 5000 ms here overrides the longer
        /// defaults of the two methods it calls.
        /// </summary>
        public bool Wait(int timeout=5000)
        {
            if (_pipeserver!=null)
            {
                return WaitForClient(timeout);
            }
            else
            {
                return WaitForServer(timeout);				
            }
        }

        /// <summary>
        /// fcntl works on native flag bits, so the managed O_NONBLOCK value is converted to the
        /// platform's value before it is masked out.
        /// </summary>
        static int FCNTL_O_NONBLOCK = NativeConvert.FromOpenFlags(OpenFlags.O_NONBLOCK);
    }
}
