/*
 * Lists the kinds of addon relation, numbered from Normal at 0 to Unused at 3.
 */
namespace Dratavo.Radium.Desktop.Models.Addons
{
	// ==================================================

	public enum RelatedAddonType
	{
		Normal,
		Ignored,
		Unmanaged,
		Unused
	}
}
