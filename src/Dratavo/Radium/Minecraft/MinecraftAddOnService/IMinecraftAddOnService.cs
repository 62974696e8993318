using System;
using Dratavo.Minecraft.Models;
using System.ServiceModel;

namespace Dratavo.Radium.Minecraft.MinecraftAddOnService
{
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://addonservice.example/", ConfigurationName = "MinecraftAddOnService.IMinecraftAddOnService")]
	public interface IMinecraftAddOnService
	{
		[OperationContract(Action = "http://addonservice.example/IMinecraftAddOnService/GetMinecraftVersion", ReplyAction = "http://addonservice.example/IMinecraftAddOnService/GetMinecraftVersionResponse")]
		MinecraftGameVersion GetMinecraftVersion(string key);

		[OperationContract(Action = "http://addonservice.example/IMinecraftAddOnService/GetModLoader", ReplyAction = "http://addonservice.example/IMinecraftAddOnService/GetModLoaderResponse")]
		MinecraftModLoaderVersion GetModLoader(string key);
	}
}
