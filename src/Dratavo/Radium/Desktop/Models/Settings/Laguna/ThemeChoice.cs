/*
 * Lists selectable themes as light and dark pairs, with DratavoLight at 0 as the default.
 */
namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	public enum ThemeChoice
	{
		DratavoLight,
		DratavoDark,
		WowHordeLight,
		WowHordeDark,
		WowAllianceLight,
		WowAllianceDark,
	}
}
