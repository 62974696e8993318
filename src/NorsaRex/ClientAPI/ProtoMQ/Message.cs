/*
 * A message made of an ordered list of byte frames plus an optional address, with an indexer over
 * the frames and a hex dump for logging.
 */
using System.Collections.Generic;
using System.Text;

namespace NorsaRex.ClientAPI.ProtoMQ
{
    public class Message
    {
        public List<byte[]> Data;
        public byte[] Address;

        public Message(List<byte[]> data, byte[] address = null)
        {
            Data = data;
            Address = address;
        }

        /// <summary>
        /// Wraps a single frame in a one-element list, so the indexer and ToString treat both
        /// constructors the same way.
        /// </summary>
        public Message(byte[] data, byte[] address = null)
        {
            Data = new List<byte[]>() { data };
            Address = address;
        }

        public byte[] this[int i]
        {
            get { return Data[i]; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // For a null address and one frame {0x0a, 0xff}, the output is address=null
            // packet0=0aff.
            sb.AppendFormat("address={0}", Address != null ? Address.bin2hex() : "null");
            for (var i = 0; i < Data.Count; i++)
            {
                sb.AppendFormat(" packet{0}={1}", i, Data[i].bin2hex());
            }
            return sb.ToString();
        }
    }
}
