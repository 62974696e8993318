namespace Dratavo.Games.Sims4
{
    /// <summary>
    /// Finds the language the installed game runs in, which names its localized documents folder.
    /// </summary>
    public interface ISims4LocaleDetector
    {
        string Detect();
    }
}
