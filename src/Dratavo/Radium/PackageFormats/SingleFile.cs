/*
 * Declares the package format named "File", of type FilePathFingerprint and version 1, exported
 * for composition as an IPackageFormat.
 */
using System.ComponentModel.Composition;
using Dratavo.AddOns;

namespace Dratavo.Radium.PackageFormats
{
	[Export(typeof(IPackageFormat))]
	public class SingleFile : BaseScanner
	{
		public override string Name
		{
			get { return "File"; }
		}

		public override PackageTypes PackageType
		{
			get { return PackageTypes.FilePathFingerprint; }
		}

		public override int Version
		{
			get { return 1; }
		}
	}
}
