/*
 * Holds one file hash as a kind and a value; Type can change after construction, Value cannot.
 */
using Dratavo.Domain.Mods.Files.Integrity;

namespace Dratavo.Domain.Mods.Files
{
    public class FileHash
    {
        private FileHash()
        {

        }

        public FileHash(FileHashType type, string value)
        {
            Type = type;
            Value = value;
        }

        public FileHashType Type { get; set; }
        public string Value { get; private set; }        
    }
}
