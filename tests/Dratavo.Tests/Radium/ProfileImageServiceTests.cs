/*
 * Checks that ProfileImageService.SaveImage, when given the image path an instance already uses,
 * leaves both the stored path and the file in place.
 */
using System;
using System.IO;
using Dratavo.Radium;
using Dratavo.Radium.Mods;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class ProfileImageServiceTests : IDisposable
    {
        /// <summary>
        /// The folder is only created by the test, so Dispose checks that it exists before deleting
        /// it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "profile-image-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        [Fact]
        public void SavingTheCurrentImageAgainKeepsItsFile()
        {
            var image = Path.Combine(_root, "profileImage", "icon.png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            File.WriteAllText(image, "png");
            string stored = image;
            var instance = new Mock<IGameInstance>();
            instance.SetupGet(i => i.InstallPath).Returns(_root);
            // The getter reads `stored` on every call, and the callback below updates it. Any
            // change SaveImage makes through ChangeProfileImagePath is therefore seen by the
            // assertions.
            instance.SetupGet(i => i.ProfileImagePath).Returns(() => stored);
            instance.Setup(i => i.ChangeProfileImagePath(It.IsAny<string>())).Callback<string>(p => stored = p);

            new ProfileImageService(new Dratavo.TechService.IO.FileSystemService()).SaveImage(image, instance.Object);

            Assert.Equal(image, stored);
            Assert.True(File.Exists(image));
        }
    }
}
