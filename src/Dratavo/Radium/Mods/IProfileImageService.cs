/*
 * Saves an image from a path as a game instance's profile image, or removes that image.
 */
using Dratavo.Radium.Games.Instance;

namespace Dratavo.Radium.Mods
{
    public interface IProfileImageService
    {
        void SaveImage(string imagePath, IGameInstance gameInstance);
        void RemoveImage(IGameInstance gameInstance);
    }
}
