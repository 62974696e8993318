/*
 * Extension helper that renders bytes as lowercase hexadecimal text, used by Message.ToString.
 */
namespace NorsaRex.ClientAPI.ProtoMQ
{
    public static class Extensions
    {
        public static char[] hexlookup = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

        /// <summary>
        /// Converts a byte array to a lowercase hex string.
        /// </summary>
        public static string bin2hex(this byte[] data)
        {
            int i = 0, j = 0, length = data.Length;
            var chars = new char[length*2];
            while (i < length)
            {
                byte b = data[i++];
                // High nibble first, so byte 0x3C gives '3' then 'c'; an empty array yields an
                // empty string.
                chars[j++] = hexlookup[b >> 4];
                chars[j++] = hexlookup[b & 0xF];
            }
            return new string(chars, 0, chars.Length);
        }
    }
}
