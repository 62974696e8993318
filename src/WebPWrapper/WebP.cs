/*
 * Interop types that mirror native WebP decoder structures and are laid out for marshalling to
 * native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace WebPWrapper
{
#pragma warning disable 1591
#pragma warning disable IDE1006 

    internal enum DecState : int
    {
        STATE_WEBP_HEADER,
        STATE_VP8_HEADER,
        STATE_VP8_PARTS0,
        STATE_VP8_DATA,
        STATE_VP8L_HEADER,
        STATE_VP8L_DATA,
        STATE_DONE,
        STATE_ERROR
    }

    /// <summary>
    /// Both fields start at offset zero, so this acts as a C union: writing one view overwrites the
    /// other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct RGBA_YUVA_Buffer
    {
        [FieldOffset(0), ]
        public WebPRGBABuffer RGBA;

        [FieldOffset(0)]
        public WebPYUVABuffer YUVA;
    }

    internal struct WebPBitstreamFeatures
    {
        public int Width;
        public int Height;
        public int Has_alpha;
        public int Has_animation;
        public int Format;

        /// <summary>
        /// Five inline 32-bit words, marshalled by value, keep the struct the same size as its
        /// native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U4)]
        private readonly UInt32[] pad;
    }
}
