/*
 * One top-level folder of a mod file with its fingerprint; InvalidFingerprint stays writable so
 * IsProjectInstallValid can mark modules whose path is missing on disk.
 */
namespace Dratavo.Domain.Mods.Files
{
    public class ModFileModule
    {
        public ModFileModule(string foldername, long fingerprint, bool invalidFingerprint)
        {
            Foldername = foldername;
            Fingerprint = fingerprint;
            InvalidFingerprint = invalidFingerprint;
        }

        private ModFileModule()
        {

        }

        public string Foldername { get; private set; }

        public long Fingerprint { get; private set; }

        public bool InvalidFingerprint { get; set; }
    }
}
