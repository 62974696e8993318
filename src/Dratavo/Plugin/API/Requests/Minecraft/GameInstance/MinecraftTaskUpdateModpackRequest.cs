/*
 * Immutable request to update a game instance to a given file ID, with a flag that selects
 * installing as a new instance, plus the reply callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftTaskUpdateModpackRequest : ApiRequestBase
	{
		internal MinecraftTaskUpdateModpackRequest(string gameInstanceID, int fileID, bool asNewInstance, Action<object> callback) : base(callback)
		{
			GameInstanceID = gameInstanceID;
			FileID = fileID;
			AsNewInstance = asNewInstance;
		}

		public string GameInstanceID { get; }
		public int FileID { get; }
		public bool AsNewInstance { get; }
	}
}
