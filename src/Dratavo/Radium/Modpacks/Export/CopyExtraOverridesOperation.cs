using Dratavo.Domain.Projects;
using System.Collections.Generic;

namespace Dratavo.Radium.Modpacks.Export
{
    /// <summary>
    /// Used to send data into the GameExportPackages to perform the extra
    /// copy steps needed to create an override folder
    /// </summary>
    public class CopyExtraOverridesOperation
    {
        //Where we are getting the source files from
        public string SourcePath { get; private set; }
        //Where we want to copy the files into
        public string TargetPath { get; private set; }
        //list of all the projects installed that we are creating an export from. Intended to serve as a sanity check
        //to insure that we are not attempting to copy files specific to installed mods into a modpack
        public IEnumerable<IProjectInstance> Projects { get; private set; }

        /// <summary>
        /// Holds references only; nothing is validated, so a null path or project list reaches the
        /// game-specific copier as is.
        /// </summary>
        public CopyExtraOverridesOperation(string sourcePath,
                                           string targetPath,
                                           IEnumerable<IProjectInstance> projects)
        {
            SourcePath = sourcePath;
            TargetPath = targetPath;
            Projects = projects;
        }

    }
}
