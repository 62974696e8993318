namespace Dratavo.Server.Communication.Networking
{
    /// <summary>
    /// Failed() is represented by both values being null.
    /// </summary>
    public class TcpRoundTripResult
    {
        public byte[] ResponseBytes { get; }
        public int? ElapsedMs { get; }

        public TcpRoundTripResult(byte[] responseBytes, int? elapsedMs)
        {
            this.ResponseBytes = responseBytes;
            this.ElapsedMs = elapsedMs;
        }

        public static TcpRoundTripResult Failed() => new TcpRoundTripResult(null, null);
    }
}
