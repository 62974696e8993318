using System;
using System.Linq;
using System.Windows;
using Dratavo.AddOns;
namespace Dratavo.Radium
{
	/// <summary>
	/// Represents an partial instance of an addon. This will provide some abstraction from an AddOnPackage
	/// </summary>
	public interface IAddonInstance
	{
		/// <summary>
		/// The addon class that contains the addon file
		/// </summary>
		AddOn ParentAddOn { get; }
		/// <summary>
		/// The AddOnFile object that holds all the information about the instance
		/// </summary>
		AddOnFile CurrentFile { get; }
		/// <summary>
		/// The ID of the Addon
		/// </summary>
		Int32 ID { get; }
	}
}
