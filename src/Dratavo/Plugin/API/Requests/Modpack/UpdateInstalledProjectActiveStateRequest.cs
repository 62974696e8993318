namespace Dratavo.Plugin.API.Requests.Modpack
{
	/// <summary>
	/// Update instance installed project active state request.
	/// </summary>
	internal class UpdateInstalledProjectActiveStateRequest : ApiRequestBase
	{
		/// <summary>
		/// Instantiates a new instance of the <see cref="UpdateInstalledProjectActiveStateRequest"/> class.
		/// </summary>
		internal UpdateInstalledProjectActiveStateRequest(object dataObj, System.Action<object> callback)
			: base(callback)
		{
			// The payload stays untyped here and is only parsed as JSON by the handler, so a
			// malformed body fails there rather than at construction.
			DataObj = dataObj;
		}

		/// <summary>
		/// The params that are used as the request body.
		/// Expect The payload to be: \see Dratavo::Client::Contract::Minecraft::UpdateInstalledProjectsActiveStateRequest
		/// </summary>
		public object DataObj { get; }
	}
}
