namespace Dratavo.AppService.Minecraft.Errors
{
	/// <summary>
	/// Members are turned into reason strings by name, so renaming one changes the reported reason.
	/// </summary>
	public enum MinecraftError
	{
		/// <summary>
		/// Unknown error
		/// </summary>
		Unknown,

		/// <summary>
		/// Requested modpack could not be found
		/// </summary>
		ModpackNotFound
	}
}
