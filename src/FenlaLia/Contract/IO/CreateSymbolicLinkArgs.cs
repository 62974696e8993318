namespace FenlaLia.Contract.IO
{
	/// <summary>
	/// Settable request carrying both link ends and whether the target is a file or folder.
	/// </summary>
	public class CreateSymbolicLinkArgs : BaseServiceRequest<CreateSymbolicLinkArgs>
	{
		public string Source { get; set; }
		public string Destination { get; set; }
		public bool IsFile { get; set; }
	}
}
