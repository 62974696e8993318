/*
 * Singleton registry of a fixed list of four package format instances, created once with the
 * manager. PackageFormats returns the same array on every call, so a change to its elements is
 * seen by every caller.
 */
using System.ComponentModel.Composition;
using Dratavo.AddOns;
using Dratavo.Common.Base;

namespace Dratavo.Radium.PackageFormats
{
	public class PackageFormatManager : BaseSingleton<PackageFormatManager>
	{
		private readonly IPackageFormat[] _mPackageFormats = new IPackageFormat[]
		                                                     {
		                                                     	new Folder(),
		                                                     	new Mod(),
		                                                     	new SingleFile(),
                                                                new Cmod2()
		                                                     };

		public IPackageFormat[] PackageFormats
		{
			get { return _mPackageFormats; }
		}
	}
}
