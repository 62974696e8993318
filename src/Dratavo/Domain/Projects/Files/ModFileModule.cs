/*
 * Describes one folder of a mod file by its name and a long fingerprint. It also has an
 * InvalidFingerprint flag that, unlike the other two values, can be changed after construction.
 */
namespace Dratavo.Domain.Projects.Files
{
    public class ModFileModule
    {
        #region Constructors

        private ModFileModule()
        { }

        public ModFileModule(string foldername, long fingerprint, bool invalidFingerprint)
        {
            Foldername = foldername;
            Fingerprint = fingerprint;
            InvalidFingerprint = invalidFingerprint;
        }

        #endregion

        #region Properties

        public string Foldername { get; private set; }
        public long Fingerprint { get; private set; }
        public bool InvalidFingerprint { get; set; }
        #endregion
    }
}
