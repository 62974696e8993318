/*
 * Hashes a file with SHA1 or MD5 and returns the hash as text.
 */
namespace Dratavo.Domain.IO
{
    public enum HashAlgorithmType
    {
        SHA1 = 1,
        MD5 = 2
    }

    public interface IFileHashService
    {
        string GetFileHash(string filePath, HashAlgorithmType type);
    }
}
