/*
 * Pairs a name with a RelatedAddonType. The constructor sets both once, and other classes can only
 * read them.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class RelatedAddonInfo : IDesktopAdapterModel
	{
		#region Properties

		private String nameBackingField;
		public String Name
		{
			get { return nameBackingField; }
			private set { nameBackingField = value; }
		}

		private RelatedAddonType typeBackingField;
		public RelatedAddonType Type
		{
			get { return typeBackingField; }
			private set { typeBackingField = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Neither value is checked, so a null name is kept.
		/// </summary>
		public RelatedAddonInfo (String name, RelatedAddonType type)
		{
			Name = name;
			Type = type;
		}

		#endregion
	}
}
