/*
 * Scans a game instance's install for addons by passing each category section to the package
 * format registered for that section's package type. Both scan methods first require the section
 * to have a platform path and an existing directory, taking the directory from the instance's
 * install path when needed. They then look up the format in PackageFormatManager.Instance.
 * ScanSingleFile hands one file to the format's ScanFile, while ScanAddons walks every section and
 * calls DetectAddons. A section with no matching format is skipped without any error.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Fingerprinting
{
    public class FingerprintManager
    {
        public const int SEED = 1;

        private IGameInstance GameInstance { get; set; }

        public FingerprintManager(IGameInstance pGameInstance)
        {
            GameInstance = pGameInstance;
        }

        public void ScanSingleFile(BackgroundWorker pWorker, CategorySection pSection, string pFile)
        {
            if (pSection.GetPlatformSafePath() == null)
            {
                return;
            }

            if (pSection.Directory == null)
            {
                // Only a missing directory is filled in here; a directory that is set but absent
                // on disk is rejected by the existence check below.
                pSection.SetDirectory(GameInstance.InstallPath);
            }

            if (pSection.Directory == null)
            {
                return;
            }

            if (!pSection.Directory.Exists)
            {
                return;
            }

            // If several formats share a package type, the first one in the list is used.
            IPackageFormat packageFormat = PackageFormatManager.Instance.PackageFormats
                .FirstOrDefault(p => p.PackageType == pSection.PackageType);
            if (packageFormat != null)
            {
                var fileInfo = new FileInfo(pFile);
                packageFormat.ScanFile(fileInfo, pSection);
            }
        }

        public void ScanAddons(BackgroundWorker pWorker)
        {
            if (GameInstance.Sections == null) { return; }

            foreach (CategorySection section in GameInstance.Sections)
            {
                if (section.GetPlatformSafePath() == null)
                {
                    continue;
                }

                // Unlike ScanSingleFile, this also resets a directory that is set but missing,
                // then re-checks before skipping the section.
                if (section.Directory == null || !section.Directory.Exists)
                {
                    section.SetDirectory(GameInstance.InstallPath);
                }

                if (section.Directory == null || !section.Directory.Exists)
                {
                    continue;
                }

                IPackageFormat packageFormat =
                    PackageFormatManager.Instance.PackageFormats.FirstOrDefault(
                        p => p.PackageType == section.PackageType);
                packageFormat?.DetectAddons(GameInstance, section);
            }
        }
    }
}
