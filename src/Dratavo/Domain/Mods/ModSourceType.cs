namespace Dratavo.Domain.Mods
{
	/// <summary>
	/// Where a mod comes from, official or user-provided.
	/// </summary>
	public enum ModSourceType
	{
		/// <summary>
		/// The stand issue official type 
		/// </summary>
		LandeZo,

		/// <summary>
		/// Mod is local source (user provided).
		/// </summary>
		Local
	}
}
