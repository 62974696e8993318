/*
 * Holds whatever IPackageFormat implementations are injected and exposes that same collection,
 * unchanged, through PackageFormats.
 */
using System.Collections.Generic;
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Addons.PackageFormats
{
	public class PackageFormatManager : IPackageFormatManager
	{
		private readonly IEnumerable<IPackageFormat> _packageFormats;

		public IEnumerable<IPackageFormat> PackageFormats => _packageFormats;

		public PackageFormatManager(IEnumerable<IPackageFormat> packageFormats)
		{
			_packageFormats = packageFormats;
		}
	}
}
