/*
 * Treats codec info as valid exactly when its packet duration in milliseconds appears in
 * AudioConstants.ValidPacketMilliseconds; no other field is checked.
 */
using System;
using System.Runtime.CompilerServices;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice.Audio.Codecs {
    public static class CodecInfoExtensions {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean IsValid(this CodecInfo codecInfo) {
            if (!AudioConstants.ValidPacketMilliseconds.Contains(codecInfo.PacketMilliseconds)) {
                return false;
            }
            return true;
        }
    }
}
