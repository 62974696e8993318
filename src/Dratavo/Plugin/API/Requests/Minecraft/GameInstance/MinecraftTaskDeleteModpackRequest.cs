/*
 * Immutable request to delete a game instance, identified by its string ID, with a flag for also
 * deleting backups and a reply callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftTaskDeleteModpackRequest : ApiRequestBase
	{
		internal MinecraftTaskDeleteModpackRequest(string gameInstanceID, bool deleteBackups, Action<object> callback) : base(callback)
		{
			GameInstanceID = gameInstanceID;
			DeleteBackups = deleteBackups;
		}

		public string GameInstanceID { get; }
		public bool DeleteBackups { get; }
	}
}
