using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods
{
	/// <summary>
	/// The response model for a repair file associations request.
	/// </summary>
	public class RepairFileAssociationsResponse : DesktopServiceResponse
	{
		/// <summary>
		/// Returns true if the file associations were successfully repaired.
		/// </summary>
        public bool Result { get; set; }

		/// <summary>   Initializes a new instance of the <see cref="RepairFileAssociationsResponse"/> class. </summary>

		public RepairFileAssociationsResponse()
		{ }
	}
}
