/*
 * Response that carries the installed mods as an array of InstalledModModel.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Models;

namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts
{
	public class GetInstalledModsResponse
	{
		public InstalledModModel[] InstalledAddons { get; set; }
	}
}
