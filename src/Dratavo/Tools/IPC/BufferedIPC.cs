/*
 * Carries length-prefixed byte packets between two processes over a pair of named pipes, one per
 * direction. The constructor opens a client-role and a server-role SimpleIPC whose name suffixes
 * are crossed between the two sides, and Wait must succeed before Write or Read is used. Write
 * sends through the client-role pipe, while Read takes from the server-role pipe. A static switch
 * turns on hex and text logging of every prefix and payload.
 */
using System;

using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using Dratavo.Tools;
using Dratavo.Logging;
using System.Text;

namespace Dratavo.Tools.IPC
{
    public class BufferedIPC : IDisposable
    {
        public static bool DoLogIPC = false;

        const int ReadChunkSize = 81920;

        SimpleIPC ipcClient;
        SimpleIPC ipcServer;

        bool _failed = false;

        public BufferedIPC(IPCType type, String pipekey = null)
        {
            try
            {
                switch (type)
                {
                    case IPCType.Client:
                        // A Client writes on "-0" and reads on "-1"; a Server does the reverse, so
                        // each side's writing pipe pairs with the other side's reading pipe.
                        ipcClient = new SimpleIPC(IPCType.Client, pipekey + "-0");
                        ipcServer = new SimpleIPC(IPCType.Server, pipekey + "-1");
                        break;
                    case IPCType.Server:
                        ipcClient = new SimpleIPC(IPCType.Client, pipekey + "-1");
                        ipcServer = new SimpleIPC(IPCType.Server, pipekey + "-0");
                        break;
                }
            }
            catch
            {
                // Wait then returns false at once instead of touching pipes that were never
                // opened.
                _failed = true;
                Dispose();
            }
        }

        static char[] hexlookup = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

        /// <summary>
        /// Turns each byte into two lowercase hex digits, high nibble first, so 0x3C becomes "3c"
        /// and the output is twice as long as the input.
        /// </summary>
        static string bin2hex(byte[] data)
        {
            int i = 0;
            int j = 0;
            int dlen = data.Length;
            char[] t = new char[dlen * 2];

            while (i < dlen)
            {
                byte b = data[i++];
                t[j++] = hexlookup[b >> 4];
                t[j++] = hexlookup[b & 0xF];
            }

            return new String(t, 0, t.Length);
        }

        static void LogHex(string title, byte[] buf)
        {
            if (!DoLogIPC) return;
            StringBuilder Hex = new StringBuilder();
            StringBuilder Ascii = new StringBuilder();

            Hex.Append(bin2hex(buf));
            for (int i = 0; i < buf.Length; ++i)
            {
                // Control bytes below 32 print as '.' so the log entry stays on one line.
                Ascii.Append((char)(buf[i] < 32 ? 46 : buf[i]));
            }

            Logger.Info(String.Format("{0} : {1}/{2} : {3} : {4}", title, buf.Length, buf.Length, Hex.ToString(), Ascii.ToString()));
        }


        public bool Wait(int timeout = 5000)
        {
            if (_failed) return false;
            // Each pipe gets its own timeout, so a failure on the second pipe can take up to twice
            // the timeout in all.
            if (!ipcClient.Wait(timeout)) return false;
            if (!ipcServer.Wait(timeout)) return false;
            return true;
        }

        public bool Write(byte[] buffer)
        {
            LogHex("IPC::Write", BitConverter.GetBytes(buffer.Length));
            // The Int32 length goes first so that Read knows how many payload bytes follow.
            ipcClient.bw.Write(buffer.Length);
            LogHex("IPC::Write", buffer);
            ipcClient.bw.Write(buffer);
            return true;
        }

        public byte[] Read()
        {
            var buflen = ipcServer.br.ReadInt32();
            LogHex("IPC::Read", BitConverter.GetBytes(buflen));
            if (buflen < 0)
            {
                throw new InvalidDataException("Invalid message length: " + buflen);
            }

            byte[] buffer;
            // A length above ReadChunkSize is read in pieces; for example, a 200000-byte prefix is
            // read as 81920, 81920 and 36160 bytes.
            if (buflen <= ReadChunkSize)
            {
                buffer = ipcServer.br.ReadBytes(buflen);
            }
            else
            {
                // Grow the buffer only as data actually arrives
                using (var ms = new MemoryStream())
                {
                    int remaining = buflen;
                    while (remaining > 0)
                    {
                        byte[] chunk = ipcServer.br.ReadBytes(Math.Min(remaining, ReadChunkSize));
                        // An empty chunk means the stream ended, so the returned packet can be
                        // shorter than its prefix said.
                        if (chunk.Length == 0) break;
                        ms.Write(chunk, 0, chunk.Length);
                        remaining -= chunk.Length;
                    }
                    buffer = ms.ToArray();
                }
            }
            LogHex("IPC::Read", buffer);
            return buffer;
        }



        public void Dispose()
        {
            if (ipcClient != null)
            {
                ipcClient.Dispose();
                ipcClient = null;
            }

            if (ipcServer != null)
            {
                ipcServer.Dispose();
                ipcServer = null;
            }
        }

    }
}
