namespace Dratavo.Radium.Desktop.Framework
{
	/// <summary>
	/// Marks a model that desktop adapters hand to the UI and take back from it.
	/// </summary>
	public interface IDesktopAdapterModel
	{
	}
}
