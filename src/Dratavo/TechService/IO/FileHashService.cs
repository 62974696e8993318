/*
 * Computes a file's SHA1 or MD5 hash as uppercase hex, and returns null after writing the message
 * to the console on any failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Dratavo.Domain.IO;


namespace Dratavo.TechService.IO
{
    public class FileHashService : IFileHashService
    {
        public string GetFileHash(string filePath, HashAlgorithmType algorithmType)
        {
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (var bufferedStream = new BufferedStream(stream))
                {
                    // The file is opened before the algorithm is chosen, so both a missing file
                    // and an unsupported type end in the null return.
                    HashAlgorithm algorithm = GetAlgorithm(algorithmType);
                    byte[] hashBytes = algorithm.ComputeHash(bufferedStream);

                    return ByteArrayToHexString(hashBytes);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error calculating hash: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Any other enum value throws, and GetFileHash turns that into null.
        /// </summary>
        private HashAlgorithm GetAlgorithm(HashAlgorithmType type)
        {
            switch (type)
            {
                case HashAlgorithmType.SHA1:
                    return SHA1.Create();
                case HashAlgorithmType.MD5:
                    return MD5.Create();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), "Unsupported hash algorithm type");
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, for example 0x0A gives "0A", so MD5 yields
        /// 32 characters and SHA1 yields 40.
        /// </summary>
        private string ByteArrayToHexString(byte[] bytes)
        {
            var hex = new System.Text.StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.AppendFormat("{0:X2}", b);

            return hex.ToString();
        }
    }
}
