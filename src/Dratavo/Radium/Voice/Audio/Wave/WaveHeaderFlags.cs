/*
 * Bit flags for a wave buffer header, matching the Windows waveform WHDR values.
 */
namespace Dratavo.Radium.Voice.Audio.Wave
{
    using System;

    [Flags]
    public enum WaveHeaderFlags
    {
        Done = 0x01,
        Prepared = 0x02,
        BeginLoop = 0x04,
        EndLoop = 0x08,
        InQueue = 0x10
    }
}
