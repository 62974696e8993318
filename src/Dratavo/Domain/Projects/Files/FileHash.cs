/*
 * Pairs a hash kind with its hash text. The kind can be changed after construction, while the
 * value is set only by the public constructor; the parameterless constructor leaves both at their
 * defaults.
 */
using Dratavo.Domain.Projects.Files.Integrity;
using System;

namespace Dratavo.Domain.Projects.Files
{
    public class FileHash
    {
        #region Constructors

        private FileHash()
        { }

        public FileHash(FileHashType type, string value)
        {
            Type = type;
            Value = value;
        }

        #endregion

        #region Properties

        public FileHashType Type { get; set; }
        public string Value { get; private set; }

        #endregion
    }
}
