/*
 * Exports the SingleFile package format; only its PackageType differs from the inherited
 * BaseScanner behavior.
 */
using System.ComponentModel.Composition;
using Dratavo.Domain.Games;
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Addons.PackageFormats
{
	[Export(typeof(IPackageFormat))]
	public class SingleFile : BaseScanner
	{
		public override GameSectionPackageMapPackageType PackageType => GameSectionPackageMapPackageType.SingleFile;
	}
}
