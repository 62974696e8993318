using System;

namespace Dratavo.Radium.Minecraft
{
	public static class CdnUrlFixer
	{
		// The old mod loader domain no longer serves data, so it is replaced with the working one.
		private static readonly string kBadDomain  = "modloaders.legacy-cdn.example";
		private static readonly string kGoodDomain = "modloaders.cdn.example";

		/// <summary>
		/// Extension form so callers can write text.FixBadCdnDomain(); null and empty input come
		/// back unchanged.
		/// </summary>
		public static string FixBadCdnDomain( this string data )
		{
			return InternalFixBadCdnDomain( data );
		}

		private static string InternalFixBadCdnDomain( string data )
		{
			try
			{
				if ( String.IsNullOrEmpty( data ) )
				{
					return data;
				}
				// Replaces every occurrence of the old domain, not just the first; text without it
				// is returned as is.
				return data.Replace( kBadDomain, kGoodDomain );
			}
			catch ( Exception )
			{
				// Any failure falls back to the unmodified input rather than throwing.
				return data;
			}
		}
	}
}
