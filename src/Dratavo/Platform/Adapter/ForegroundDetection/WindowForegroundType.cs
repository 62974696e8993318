namespace Dratavo.Platform.Adapter.ForegroundDetection
{
    /// <summary>
    /// What the window found in the foreground belongs to.
    /// </summary>
    public enum WindowForegroundType
    {
        Unknown = 0,
        Client = 1,
        Game = 2,
        Other = 3
    }
}
