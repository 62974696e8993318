namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// Args of a detect-game-from-path request: the folder, and the game to detect there (none or
	/// zero for any known game). FromJson comes from BaseServiceRequest.
	/// </summary>
	public class DetectGameRequestData : BaseServiceRequest<DetectGameRequestData>
	{
		public int? GameId { get; set; }
		public string Path { get; set; }
	}
}
