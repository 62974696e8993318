using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	/// <summary>
	/// Launches the game through the launcher; says whether running game processes are ended first.
	/// </summary>
	internal class MinecraftTaskLaunchVanillaRequest : ApiRequestBase
	{
		internal MinecraftTaskLaunchVanillaRequest(bool terminateRunningProcesses, Action<object> callback) : base(callback)
		{
			TerminateRunningProcesses = terminateRunningProcesses;
		}

		public bool TerminateRunningProcesses { get; }
	}
}
