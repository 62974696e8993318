/*
 * Response type with no members beyond its empty public constructor.
 */
using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods
{
	public class RepairFolderPermissionsResponse
	{
		public RepairFolderPermissionsResponse()
		{ }
	}
}
