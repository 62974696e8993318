/*
 * Defines lookup arguments for installed projects, each scoped to a game instance id and narrowed
 * by installed id, project id or group id.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
	public class GetInstalledProjectByIdArgs
	{
		public string InstanceId { get; set; }
		public string InstalledProjectId { get; set; }
	}

	public class GetInstalledProjectByProjectIdArgs
	{
		public string InstanceId { get; set; }
		public int ProjectId { get; set; }
	}

	public class GetInstalledProjectsArgs
	{
		public string InstanceId { get; set; }
	}

	public class GetInstalledProjectsByGroupIdArgs
	{
		public string InstanceId { get; set; }
		public string GroupId { get; set; }
	}
}
