/*
 * Keeps a two-way BufferedIPC link running in the background. Restart opens the link and starts
 * one reader thread and one writer thread, and in managed mode a manager thread calls Restart
 * again whenever IsConnected turns false. Incoming packets go to OnReadCallback, or to ReadQueue
 * for TryRead when no callback takes them. Outgoing packets wait in WriteQueue until the writer
 * thread sends them. The threads coordinate only through the shared bool flags: each worker sets
 * _shouldAbort and its own done flag when it exits, and Restart will not build a new link until
 * both done flags are set.
 */
using System;
using System.Threading;

using System.Collections.Concurrent;
using System.IO.Pipes;
using Dratavo.Tools;
using Dratavo.Logging;

namespace Dratavo.Tools.IPC
{
    public class AsyncBufferedIPC : IDisposable
    {
        /// <summary>
        /// Holds packets that no callback handled; an empty array here marks a link that failed
        /// while reading.
        /// </summary>
        ConcurrentQueue<byte[]> ReadQueue = new ConcurrentQueue<byte[]>();
        BlockingCollection<byte[]> WriteQueue = new BlockingCollection<byte[]>(new ConcurrentQueue<byte[]>());

        BufferedIPC ipc;

        IPCType _type;
        /// <summary>
        /// All three start true, so the first Restart passes its wait loop at once.
        /// </summary>
        bool _shouldAbort = true;
        bool _readerDone = true;
        bool _writerDone = true;
        string _pipekey = null;
        bool _isConnected = false;
        bool _shouldFullStop = false;
        /// <summary>
        /// Stays true in unmanaged mode, so Dispose does not wait for a manager thread that never
        /// ran.
        /// </summary>
        bool _managerStopped = true;

        public delegate Boolean OnReadCallbackDelegate(byte[] data);

        public OnReadCallbackDelegate OnReadCallback = null;

        public AsyncBufferedIPC(IPCType type, String pipekey = null, bool managed = true)
        {
            _type = type;
            _pipekey = pipekey;

            // Unmanaged mode connects on the calling thread and blocks until BufferedIPC.Wait
            // succeeds or times out, with no retry after a failure.
            if (managed)
            {
                _managerStopped = false;

                Thread thrManage = new Thread(new ThreadStart(ManagerThread));
                thrManage.IsBackground = true;
                thrManage.Start();
            }
            else
            {
                Restart();
            }

        }

        private void ManagerThread()
        {
            try
            {

                while (!_shouldFullStop)
                {

                    // IsConnected stays true while ReadQueue holds packets, so a reconnect waits
                    // until the caller has drained them.
                    if (!IsConnected)
                    {
                        if(!_shouldFullStop) Restart();
                    }

                    System.Threading.Thread.Sleep(100);
                }
            }
            catch
            {
                _writerDone = true;
                _readerDone = true; ;
            }

            _managerStopped = true;
        }


        public void Restart()
        {
            // Blocks until the previous reader and writer have both finished, so two sets of
            // threads never share one ipc.
            while (!(_shouldAbort && _readerDone) || !_writerDone)
            {
                System.Threading.Thread.Sleep(1);
            }

            _shouldAbort = false;
            _readerDone = false;
            _writerDone = false;

            if (ipc != null)
            {
                ipc.Dispose();
                ipc = null;
            }

            ipc = new BufferedIPC(_type, _pipekey);

            // On failure every flag goes back to the idle state, so the next Restart call can
            // proceed.
            if (!ipc.Wait())
            {
                _isConnected = false;
                _shouldAbort = true;
                _readerDone = true;
                _writerDone = true;
                return;
            }

            _isConnected = true;

            Thread thrRead = new Thread(new ThreadStart(ReadThread));
            // Process can exit without termination of pipe connection
            // Helps development quite a bit
            thrRead.IsBackground = true;
            thrRead.Start();

            Thread thrWrite = new Thread(new ThreadStart(WriteThread));
            // Process can exit without termination of pipe connection
            // Helps development quite a bit
            thrWrite.IsBackground = true;
            thrWrite.Start();
        }

        public byte[] TryRead()
        {
            if (ReadQueue.Count == 0) return null;
            byte[] ret = null;
            ReadQueue.TryDequeue(out ret);
            return ret;
        }

        /// <summary>
        /// WriteQueue has no capacity bound, so TryAdd normally succeeds on the first pass; an
        /// empty array is taken by WriteThread as its signal to exit.
        /// </summary>
        public void Write(byte[] buf)
        {

            while(true)
            {
                if (WriteQueue.TryAdd(buf)) return;
            }

        }

        public bool IsConnected
        {
            get
            {
                if (ReadQueue.Count > 0) return true;
                return _isConnected;
            }
        }

        public void Stop()
        {
            _shouldFullStop = true;
            _shouldAbort = true;

            if (ipc != null)
            {
                ipc.Dispose();
                ipc = null;
            }
        }

        private void ReadThread()
        {
            while (!_shouldAbort)
            {

                try
                {
                    var buf = ipc.Read();
                    SubmitPacketToReader(buf);
                }
                catch
                {
                    // The empty array reaches the callback or TryRead as a disconnect marker, and
                    // the one added to WriteQueue wakes the writer and makes it stop.
                    SubmitPacketToReader(new byte[0]);
                    WriteQueue.TryAdd(new byte[0]);
                    break;
                }

            }

            _isConnected = false;
            _shouldAbort = true;
            _readerDone = true;
        }

        private void SubmitPacketToReader(byte[] buf)
        {
            bool Handled = false;
            if (OnReadCallback != null && buf != null)
            {
                Handled = OnReadCallback.Invoke(buf);
            }

            if (!Handled)
            {
                ReadQueue.Enqueue(buf);
            }
        }
        

        private void WriteThread()
        {
            while (!_shouldAbort)
            {
                try
                {
                    byte[] buf = null;

                    // The one-second timeout lets the loop recheck _shouldAbort even when nothing
                    // is queued.
                    WriteQueue.TryTake(out buf, 1000);

                    if (buf != null)
                    {
                        if (buf.Length == 0)
                        {
                            break;
                        }

                        ipc.Write(buf);
                    }
                }
                catch
                {
                    break;
                }
            }

            _isConnected = false;
            _shouldAbort = true;
            _writerDone = true;
        }

        public void Dispose()
        {
            // Waits for the manager and both workers to finish before disposing the queue, since
            // the writer thread takes from it until then.
            Stop();

            while (!_managerStopped) System.Threading.Thread.Sleep(1);
            while (!_writerDone) System.Threading.Thread.Sleep(1);
            while (!_readerDone) System.Threading.Thread.Sleep(1);

            if (WriteQueue != null)
            {
                WriteQueue.Dispose();
                WriteQueue = null;
            }

            if (ipc != null)
            {
                ipc.Dispose();
                ipc = null;
            }
        }

    }
}
