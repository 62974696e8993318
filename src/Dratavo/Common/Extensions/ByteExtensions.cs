/*
 * Turns a byte array into uppercase hexadecimal text, two digits per byte, so {0x0A, 0xFF} gives
 * "0AFF".
 */
namespace Dratavo.Common.Extensions
{
	public static class ByteExtensions
	{
		public static string ToHexString(this byte[] value)
		{
			int length = value.Length;
			var result = string.Empty;
			for (var i = 0; i < length; i++)
			{
				result += value[i].ToString("X").PadLeft(2, '0');
			}
			return result;
		}
	}
}
