/*
 * Checks the path extension methods and FileUtility.GetRelativePath on sample paths, showing which
 * separators, prefixes and folder boundaries each accepts.
 */
using Dratavo.Extensions;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class PathRulesTests
    {
        /// <summary>
        /// Relative paths with either separator pass; a path that climbs out with .., starts with
        /// .\, is rooted, is a share or drive path, holds a colon or is blank fails.
        /// </summary>
        [Theory]
        [InlineData("mods/a.jar", true)]
        [InlineData(@"config\b.cfg", true)]
        [InlineData("mods/../../etc/passwd", false)]
        [InlineData(@".\a", false)]
        [InlineData("/etc/passwd", false)]
        [InlineData(@"\\server\share", false)]
        [InlineData(@"C:\Windows", false)]
        [InlineData("file.txt:stream", false)]
        [InlineData("  ", false)]
        public void ContainedRelativePathStaysInsideItsFolder(string path, bool contained)
        {
            Assert.Equal(contained, path.IsContainedRelativePath());
        }

        [Fact]
        public void NormalizingDropsTheLongPathPrefixAndTrailingSeparators()
        {
            var sep = System.IO.Path.DirectorySeparatorChar;

            // Trace: the \\?\ prefix is dropped, the doubled trailing separator removed, and
            // backslashes and the platform separator become slashes.
            Assert.Equal("games/wow/Interface", (@"\\?\games" + sep + "wow" + sep + "Interface" + sep + sep).TrimAndNormalizePath());
            // A null path gives an empty string instead of throwing.
            Assert.Equal(string.Empty, ((string)null).TrimAndNormalizePath());
        }

        [Fact]
        public void SubPathNeedsAWholeFolderNameAndExcludesTheFolderItselfByDefault()
        {
            Assert.True("/games/wow/Interface".IsSubPathOf("/games/wow"));
            // wowclassic only starts with the same letters as wow, so it is not inside the folder.
            Assert.False("/games/wowclassic".IsSubPathOf("/games/wow"));
            // A trailing separator still names the folder itself, which counts only when
            // includingSamePath is true.
            Assert.False("/games/wow/".IsSubPathOf("/games/wow"));
            Assert.True("/games/wow/".IsSubPathOf("/games/wow", includingSamePath: true));
        }

        [Fact]
        public void RelativePathNeedsAWholeFolderNameAndHasNoLeadingSeparator()
        {
            var sep = System.IO.Path.DirectorySeparatorChar;

            // The result uses the platform separator and starts without one; a folder whose name
            // only begins with the base name gives an empty string.
            Assert.Equal("Pack" + sep + "mods", Dratavo.Common.IO.FileUtility.GetRelativePath("/games/Instances", "/games/Instances/Pack/mods"));
            Assert.Equal(string.Empty, Dratavo.Common.IO.FileUtility.GetRelativePath("/games/Instances", "/games/Instances2/Pack"));
        }
    }
}
