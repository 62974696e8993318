namespace Dratavo.Plugin.Request
{
    /// <summary>
    /// Request executor that runs one request at a time (ExclusiveRequestExecutor).
    /// </summary>
    public interface IExclusiveRequestExecutor : IRequestExecutor
    {
    }
}
