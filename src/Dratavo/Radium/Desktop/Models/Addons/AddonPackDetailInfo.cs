/*
 * Extends the pack summary from AddonPackInfo with a description, passing the four shared values
 * on to the base constructor.
 */
namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonPackDetailInfo : AddonPackInfo
	{
		public string Description { get; private set; }

		public AddonPackDetailInfo(int id, string name, int downloads, int numberOfAddons, string description)
			: base(id, name, downloads, numberOfAddons)
		{
			this.Description = description;
		}
	}
}
