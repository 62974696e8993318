/*
 * Request for the installed Java versions; it carries no data beyond one boolean, ForceRescan.
 */
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class GetInstalledJavaVersionsRequest : DesktopServiceRequest
	{
		/// <summary>
		/// Defaults to false unless a caller sets it.
		/// </summary>
		public bool ForceRescan { get; set; }

		public GetInstalledJavaVersionsRequest()
		{

		}
	}
} //end namespace Dratavo.Radium.Minecraft.DesktopService
