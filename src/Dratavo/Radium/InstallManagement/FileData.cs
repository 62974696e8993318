/*
 * A simple mutable pair of source and target file paths. Both paths stay null when the
 * parameterless constructor is used.
 */
namespace Dratavo.Radium.InstallManagement
{
    public class FileData
    {
        public string SourceFile { get; set; }
        public string TargetFile { get; set; }

        public FileData()
        {
        }

        public FileData(string source, string target)
        {
            SourceFile = source;
            TargetFile = target;
        }
    }
}
