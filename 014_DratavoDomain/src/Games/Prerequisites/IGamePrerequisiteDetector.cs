namespace Dratavo.Domain.Games.Prerequisites
{
    public interface IGamePrerequisiteDetector : IGameSpecific
    {
        /// <summary>
        /// Returns nothing and takes the instance id as a string.
        /// </summary>
        void Detect(string gameInstanceId);
    }
}
