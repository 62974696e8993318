using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	/// <summary>
	/// Names the instance to copy into a new instance.
	/// </summary>
	internal class MinecraftTaskDuplicateModpackRequest : ApiRequestBase
	{
		internal MinecraftTaskDuplicateModpackRequest(string gameInstanceID, Action<object> callback) : base(callback)
		{
			GameInstanceID = gameInstanceID;
		}

		public string GameInstanceID { get; }
	}
}
