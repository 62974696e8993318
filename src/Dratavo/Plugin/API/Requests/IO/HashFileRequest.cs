/*
 * Request to hash the file at FilePath using the HashAlgorithmType chosen by the caller. Both
 * values are stored with the callback.
 */
using Dratavo.Domain.IO;
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class HashFileRequest : ApiRequestBase
    {
        internal HashFileRequest(string filePath, HashAlgorithmType hashType, Action<object> callback) : base(callback)
        {
            FilePath = filePath;
            HashType = hashType;
        }

        public string FilePath { get; }

        public HashAlgorithmType HashType { get; }
    }
}
