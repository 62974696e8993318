/*
 * Lists bug types, each with a Description attribute, numbered from None at 0 to Other at 5.
 */
using System.ComponentModel;

namespace Dratavo.Radium.Enumerations
{
	// ==================================================
	
	public enum ELandezoBugType
	{
		[Description("")]
		None,
		[Description("d")]Defect,
		[Description("e")]Enhancement,
		[Description("t")]Task,
		[Description("p")]Patch,
		[Description("o")]Other
	}

	// ==================================================
}
