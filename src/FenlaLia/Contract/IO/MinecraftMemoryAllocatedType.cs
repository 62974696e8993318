namespace FenlaLia.Contract.IO
{
	/// <summary>
	/// How an instance's memory is chosen; values match the domain's saved type, which is cast to it.
	/// </summary>
	public enum MinecraftMemoryAllocatedType
	{
		Default = 0,
		Custom = 1,
		Recommend = 2
	}
}
