namespace FenlaLia.Contract
{
	/// <summary>
	/// A request that names the game instance it belongs to; BaseGameInstanceRequest sets the guid
	/// after parsing.
	/// </summary>
	public interface IGameInstanceRequestId
	{
		string GameInstanceGuid { get; set; }
	}
}
