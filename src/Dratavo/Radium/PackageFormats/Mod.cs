/*
 * Declares the package format named "Recognized Mods", of type ModPathFingerprint and version 1,
 * exported for composition as an IPackageFormat.
 */
using System;
using System.ComponentModel.Composition;
using Dratavo.AddOns;
using Dratavo.Hashing;

namespace Dratavo.Radium.PackageFormats
{
	using Radium.Enumerations;

	[Export(typeof(IPackageFormat))]
	public class Mod : BaseScanner
	{
		public override string Name { get { return "Recognized Mods"; } }

		public override PackageTypes PackageType
		{
			get { return PackageTypes.ModPathFingerprint; }
		}

		public override int Version
		{
			get { return 1; }
		}
	}
}
