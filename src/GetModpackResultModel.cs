/// <summary>
/// Pairs a modpack model with a Minecraft instance model as one result.
/// </summary>
public class GetModpackResultModel
{
	public FenlaLia.Contract.Modpack.ModpackInstanceModel modpack { get; set; }
	public FenlaLia.Contract.Modpack.MinecraftInstanceModel instance { get; set; }
}
