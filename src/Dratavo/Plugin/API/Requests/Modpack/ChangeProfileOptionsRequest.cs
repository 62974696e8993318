/*
 * Immutable request for profile option changes: modpack ID, image path, name and a nullable
 * content-management flag, all set once in the constructor together with the reply callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
	internal class ChangeProfileOptionsRequest : ApiRequestBase
	{
		internal ChangeProfileOptionsRequest(string modpackId, string imagePath, string modpackName, bool? allowContentManagement, Action<object> callback) : base(callback)
		{
			ModpackId = modpackId;
			ImagePath = imagePath;
			ModpackName = modpackName;
			AllowContentManagement = allowContentManagement;
		}

		public string ModpackId { get; }
		public string ImagePath { get; }
		public string ModpackName { get; }
		public bool? AllowContentManagement { get; }
	}
}
