/*
 * Formats a byte count as a short size string in one of two ways: a fixed MB, KB or byte scale
 * using caller-supplied format strings, or a 1024-based scale that picks the unit from B up to EB
 * by logarithm.
 */
using System;

namespace Dratavo.Common.Extensions
{
    public static class LongExtension
    {
        /// <summary>
        /// 2048 × 512 equals 1,048,576, the same as 1024 × 1024.
        /// </summary>
        private static float MEGABYTE_BYTES { get; } = 2048f * 512f;

        private static float KILOBYTES_BYTES { get; } = 1024f;

        public static string ToFriendlyByteSize( this long value ) => ToFriendlyByteSize( value, "#,##0", "#,##0.0", "#,##0.0" );

        public static string ToFriendlyByteSize( this long value, string megabytesFormat, string kilobytesFormat, string bytesFormat ) {
            float floatValue = value;
            // Negative values fail both thresholds and are printed unscaled as bytes.
            if ( value >= MEGABYTE_BYTES ) {
                return ( floatValue / MEGABYTE_BYTES ).ToString( megabytesFormat + " MB" );
            }

            if ( value >= KILOBYTES_BYTES ) {
                return ( floatValue / KILOBYTES_BYTES ).ToString( kilobytesFormat + " KB" );
            }

            return floatValue.ToString( bytesFormat + " Bytes" );
        }

        /// <summary>
        /// Returns a formatted, human-readable file size for the given byte count.
        /// </summary>
        /// <param name="byteCount">The value being formatted into a human-readable filesize.</param>
        /// <returns>The human-readable filesize.</returns>
        public static string BytesToString( this long byteCount ) {
            var suffix = new[] { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            // Zero is handled first because its logarithm is negative infinity.
            if ( byteCount == 0 ) {
                return "0" + suffix[0];
            }

            var bytes = Math.Abs( byteCount );
            // Example: 1536 has a base-1024 log of about 1.06, giving place 1, and 1536 / 1024 =
            // 1.5 is returned as 1.5KB.
            int place = Convert.ToInt32( Math.Floor( Math.Log( bytes, 1024 ) ) );
            double scaled = Math.Round( bytes / Math.Pow( 1024, place ), 1 );
            return ( Math.Sign( byteCount ) * scaled ) + suffix[place];
        }
    }
}
