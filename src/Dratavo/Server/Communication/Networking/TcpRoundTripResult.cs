/*
 * Holds a result as get-only values: response bytes and elapsed milliseconds, plus a follow-up
 * time and cancellation reason that only the four-argument constructor sets.
 */
namespace Dratavo.Server.Communication.Networking
{
    /// <summary>
    /// Failed() is represented by both values being null.
    /// </summary>
    public class TcpRoundTripResult
    {
        public byte[] ResponseBytes { get; }
        public int? ElapsedMs { get; }
        public int? FollowUpRoundTripMs { get; }
        public string CancellationReason { get; }

        public TcpRoundTripResult(byte[] responseBytes, int? elapsedMs)
        {
            this.ResponseBytes = responseBytes;
            this.ElapsedMs = elapsedMs;
        }

        /// <summary>
        /// Elapsed time comes first here but second in the two-argument constructor it chains to,
        /// so swapping argument order changes which values are set.
        /// </summary>
        public TcpRoundTripResult(int? elapsedMs, byte[] responseBytes, int? followUpRoundTripMs, string cancellationReason)
            : this(responseBytes, elapsedMs)
        {
            this.FollowUpRoundTripMs = followUpRoundTripMs;
            this.CancellationReason = cancellationReason;
        }

        public static TcpRoundTripResult Failed() => new TcpRoundTripResult(null, null);
    }
}
