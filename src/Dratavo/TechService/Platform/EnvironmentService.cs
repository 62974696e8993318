using System;
using Dratavo.Domain.Platform;

namespace Dratavo.TechService.Platform
{
	/// <summary>
	/// The machine's name and the user's and the shared documents folders.
	/// </summary>
	public class EnvironmentService : IEnvironmentService
	{
		public string GetMachineName() => Environment.MachineName;

		public string GetUserDocumentsFolderPath() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		public string GetSharedDocumentsFolderPath() => Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
	}
}
