namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// Property changes for several installed projects of one instance.
	/// </summary>
	public class UpdateInstalledProjectsPropertiesRequest : BaseServiceRequest<UpdateInstalledProjectsPropertiesRequest>
	{
		public string InstanceId { get; set; }
		public UpdateInstalledProjectPropertiesChange[] Projects { get; set; }
	}

	/// <summary>
	/// One Locked flag for every listed project of one instance.
	/// </summary>
	public class UpdateInstalledProjectsLockedStateRequest : BaseServiceRequest<UpdateInstalledProjectsLockedStateRequest>
	{
		public string InstanceId { get; set; }
		public string[] ProjectsIds { get; set; }
		public bool Locked { get; set; }
	}
}
