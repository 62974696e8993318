/*
 * Pairs an ESavePackResult with a file name. The constructor fixes both, and other classes can
 * only read them.
 */
using System;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Enumerations;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class SaveAddonPackInfo : IDesktopAdapterModel
	{
		#region Properties

		/// <summary>
		/// Holds the value of Result, and no other member reads or writes it.
		/// </summary>
		private ESavePackResult reasonBackingField;
		public ESavePackResult Result
		{
			get { return reasonBackingField; }
			private set { reasonBackingField = value; }
		}

		private String fileNameBackingField;
		public String FileName
		{
			get { return fileNameBackingField; }
			private set { fileNameBackingField = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The file name is stored as given, null included.
		/// </summary>
		public SaveAddonPackInfo (ESavePackResult result, String fileName)
		{
			Result = result;
			FileName = fileName;
		}

		#endregion
	}
}
