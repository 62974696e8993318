/*
 * Records whether an instance's flavor was converted and which flavor it had before.
 */
namespace Dratavo.Radium.Games
{
	public class GameInstanceConversionData
	{
		public bool IsFlavorConverted { get; set; }

		public string OldFlavor { get; set; }

		public GameInstanceConversionData()
		{
			IsFlavorConverted = false;
			OldFlavor = null;
		}
	}
}
