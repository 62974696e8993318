using System;
using System.Net;

namespace Dratavo.Common.Extensions
{
	public static class IPAddressExtensions
	{
		public static Int64 ToInt64(this IPAddress value)
		{
			var bytes = value.GetAddressBytes();
			Int64 r = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				r <<= 8;
				r += bytes[i];
			}
			return r;
		}
	}
}
