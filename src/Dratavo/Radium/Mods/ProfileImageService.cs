/*
 * Points a game instance's profile image either at a web URL or at a copy kept in the profileImage
 * folder under its install path. http and https URLs are stored as given. For an existing local
 * file, the old image is deleted when the path changed, and the file is then reused if it is
 * already in that folder or copied there.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain.IO;
using System;
using System.IO;

namespace Dratavo.Radium.Mods
{
    internal class ProfileImageService : IProfileImageService
    {
        private readonly IFileSystemService _fileSystemService;

        public ProfileImageService(IFileSystemService fileService)
        {
            _fileSystemService = fileService;
        }

        public void SaveImage(string imagePath, IGameInstance gameInstance)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            Uri uriImagePath;
            if (Uri.TryCreate(imagePath, UriKind.Absolute, out uriImagePath) && (uriImagePath.Scheme == Uri.UriSchemeHttp || uriImagePath.Scheme == Uri.UriSchemeHttps))
            {
                gameInstance.ChangeProfileImagePath(imagePath);
                return;
            }

            // A missing local file changes nothing, so the previous image stays.
            if (_fileSystemService.FileExists(imagePath) == false)
            {
                return;
            }

            if (imagePath != gameInstance.ProfileImagePath)
            {
                RemoveGameInstanceProfileImage(gameInstance);
            }

            string profileImageFolder = Path.Combine(gameInstance.InstallPath, "profileImage");

            // The file already sits in the profile folder, so copying it onto itself is skipped.
            if (_fileSystemService.GetDirectoryName(imagePath) == profileImageFolder)
            {
                gameInstance.ChangeProfileImagePath(imagePath);
                return;
            }

            string file = _fileSystemService.CopyFileToFolder(imagePath, profileImageFolder);
            gameInstance.ChangeProfileImagePath(Path.Combine(profileImageFolder, file));
        }

        public void RemoveImage(IGameInstance gameInstance)
        {
            RemoveGameInstanceProfileImage(gameInstance, true);
        }

        /// <summary>
        /// With the flag set, the whole folder is deleted recursively; otherwise only the current
        /// file is. Either way, the stored path becomes null.
        /// </summary>
        private void RemoveGameInstanceProfileImage(IGameInstance gameInstance, bool deleteProfileImageFolder = false)
        {
            if (deleteProfileImageFolder)
            {
                string profileImageFolder = Path.Combine(gameInstance.InstallPath, "profileImage");

                _fileSystemService.DeleteFolder(profileImageFolder, true);
            }
            else if (gameInstance.ProfileImagePath != null)
            {
                _fileSystemService.DeleteFile(gameInstance.ProfileImagePath);
            }

            gameInstance.ChangeProfileImagePath(null);
        }
    }
}
