namespace Dratavo.Platform.Adapter.Detection
{
    /// <summary>
    /// The folders a game scan skips.
    /// </summary>
    public interface IExcludedPathsRepository
    {
        bool Exists(string path);
    }
}
