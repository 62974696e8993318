namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IGamePrerequisiteDetector : IGameSpecific
    {
        /// <summary>
        /// Checks the game installed at the given path; throws PrerequisiteFailedException when one is missing.
        /// </summary>
        void Detect(string path);
    }
}
