namespace Dratavo.Plugin.Request
{
    /// <summary>
    /// Request executor that lets requests run side by side (ConcurrentRequestExecutor).
    /// </summary>
    public interface IConcurrentRequestExecutor : IRequestExecutor
    {
    }
}
