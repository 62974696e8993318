/*
 * Hash algorithms a file checksum may use, SHA-1 or MD5, numbered from 1.
 */
namespace Dratavo.Domain.Mods.Files.Integrity
{
    public enum FileHashType
    {
        SHA1 = 1,
        MD5 = 2
    }
}
