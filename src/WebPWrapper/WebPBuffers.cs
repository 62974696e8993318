/*
 * Mirror libwebp's RGBA and YUVA output buffers for marshalling; sequential layout keeps the
 * native field order, so reordering or retyping a field breaks the match.
 */
using System;
using System.Runtime.InteropServices;

namespace WebPWrapper
{
    // The decoder's output views as libwebp lays them out (decode.h).

    [StructLayout(LayoutKind.Sequential)]
    internal struct WebPRGBABuffer
    {
        public IntPtr rgba;
        public int stride;
        /// <summary>
        /// size_t maps to UIntPtr, so this field is 32 or 64 bits wide to match the process.
        /// </summary>
        public UIntPtr size;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct WebPYUVABuffer
    {
        public IntPtr y;
        public IntPtr u;
        public IntPtr v;
        public IntPtr a;
        public int y_stride;
        public int u_stride;
        public int v_stride;
        public int a_stride;
        public UIntPtr y_size;
        public UIntPtr u_size;
        public UIntPtr v_size;
        public UIntPtr a_size;
    }
}
