/*
 * Exposes a sequence of the available package formats.
 */
using System.Collections.Generic;
using System.IO.Compression;

namespace Dratavo.Radium.Addons.PackageFormats
{
    public interface IPackageFormatManager
    {
        IEnumerable<IPackageFormat> PackageFormats { get; }

    }
}
