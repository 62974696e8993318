using Dratavo.Radium.AddonSync;

namespace Dratavo.Radium
{
	/// <summary>
	/// The add-on sync member of a game instance.
	/// </summary>
	public partial interface IGameInstance
	{
		CSyncProfile SyncProfile { get; }
	}
}
