
/*
 * Game-specific check run on a path; results come only through side effects.
 */
namespace Dratavo.Domain.Games.Detection.GamePrerequisite
{
    public interface IGamePrerequisiteDetector : IGameSpecific
    {
        void Detect(string path);
    }
}
