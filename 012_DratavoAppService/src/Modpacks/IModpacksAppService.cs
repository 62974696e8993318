using FenlaLia.Contract.Modpack;

namespace Dratavo.AppService.Modpacks
{
	/// <summary>
	/// Modpack launch, property edits and task cancellation, addressed by string ids.
	/// </summary>
	public interface IModpacksAppService
	{
		void LaunchModpack(string modpackId, string gameInstanceId);

		void ChangeModpackProperties(string modpackId, UpdateModpackPropertiesRequest request);

		void CancelModpackTask(string instanceId);
	}
}
