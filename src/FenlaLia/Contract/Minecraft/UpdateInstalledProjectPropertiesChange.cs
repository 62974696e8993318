namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// Changes to one installed project; a null member leaves that property unchanged.
	/// </summary>
	public class UpdateInstalledProjectPropertiesChange
	{
		public string ProjectId { get; set; }
		public string[] FilePaths { get; set; }
		public bool? IsEnabled { get; set; }
		public bool? IsLocked { get; set; }
	}
}
