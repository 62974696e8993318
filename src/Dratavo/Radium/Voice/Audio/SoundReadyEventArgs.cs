namespace Dratavo.Radium.Voice.Audio {
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Eventargs for calls to SoundReady
    /// </summary>
    public class SoundReadyEventArgs : EventArgs {
        private readonly byte[] _data;

        private readonly int _length;

        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// Initializes a new instance of the SoundReadyEventArgs class
        /// </summary>
        /// <param name="data">The recorded buffer recieved from audiomanager</param>
        /// <param name="bytesRecorded">The amount of bytes recieved from audiomanager</param>
        public SoundReadyEventArgs(byte[] data, int bytesRecorded) {
            // Stores the caller's array reference, not a copy, so later writes to that buffer show
            // through Data.
            _data = data;
            // Kept as given. Nothing checks it against data.Length, or checks data for null.
            _length = bytesRecorded;
        }

        /// <summary>
        /// Gets the byte[] recieved from audiomanager
        /// </summary>
        public byte[] Data {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this._data;
            }
        }

        /// <summary>
        /// Gets the amount of bytes recieved from audiomanager
        /// </summary>
        public int BytesRecorded {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this._length;
            }
        }
    }
}
