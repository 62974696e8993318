namespace Dratavo.Platform.Adapter.ForegroundDetection
{
    /// <summary>
    /// Tells what kind of window is at a screen point and whether it is the foreground one.
    /// </summary>
    public interface IForegroundWindowDetector
    {
        ForegroundWindowDetectionResult Detect(int x, int y);
    }
}
