/*
 * Holds the manifest build output: the file resources listed and the manifest file's name.
 */
using Dratavo.Radium.InstallManagement;
using System.Collections.Generic;

namespace Dratavo.Radium.Modpacks.Export
{
    public class ManifestBuildResult
    {
        public IList<ManifestResource> Files { get; set; }
        public string ManifestFilename { get; set; }
    }
}
