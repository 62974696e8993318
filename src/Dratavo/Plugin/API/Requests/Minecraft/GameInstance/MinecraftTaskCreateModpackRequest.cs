/*
 * Immutable request for creating a modpack: it holds the mod and file IDs, the instance name and
 * the install source, all set once in the constructor, plus the reply callback.
 */
using Dratavo.Domain.Games;
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.GameInstance
{
	internal class MinecraftTaskCreateModpackRequest : ApiRequestBase
	{
		internal MinecraftTaskCreateModpackRequest(int modID, int fileID, string name, InstallSource installSource, Action<object> callback) : base(callback)
		{
			ModID = modID;
			FileID = fileID;
			Name = name;
			InstallSource = installSource;
		}

		public int ModID { get; }
		public int FileID { get; }
		public string Name { get; }
		public InstallSource InstallSource { get; }
	}
}
