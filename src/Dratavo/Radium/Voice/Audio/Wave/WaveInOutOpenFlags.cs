/*
 * Callback kinds for opening a Windows wave device. These are distinct codes rather than
 * independent bits: 0x30000 equals Window plus Thread.
 */
namespace Dratavo.Radium.Voice.Audio.Wave
{
    using System;

    [Flags]
    public enum WaveInOutOpenFlags
    {
        CallbackNull = 0,
        CallbackWindow = 0x10000,
        CallbackThread = 0x20000,
        CallbackFunction = 0x30000,
        CallbackEvent = 0x50000
    }
}
