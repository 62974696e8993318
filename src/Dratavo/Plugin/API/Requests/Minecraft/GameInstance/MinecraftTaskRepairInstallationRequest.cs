using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	/// <summary>
	/// Repairs the launcher's installation; says whether running game processes are ended first.
	/// </summary>
	internal class MinecraftTaskRepairInstallationRequest : ApiRequestBase
	{
		internal MinecraftTaskRepairInstallationRequest(bool terminateRunningProcesses, Action<object> callback) : base(callback)
		{
			TerminateRunningProcesses = terminateRunningProcesses;
		}

		public bool TerminateRunningProcesses { get; }
	}
}
