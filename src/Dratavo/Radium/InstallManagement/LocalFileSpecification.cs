/*
 * Immutable pair of a local file path and whether it should give download credit, which defaults
 * to true.
 */
namespace Dratavo.Radium.InstallManagement
{
    public class LocalFileSpecification
    {
        public LocalFileSpecification(string path, bool shouldGiveDownloadCredit = true)
        {
            Path = path;
            ShouldGiveDownloadCredit = shouldGiveDownloadCredit;
        }

        public string Path { get; }
        public bool ShouldGiveDownloadCredit { get; }
    }
}
