namespace Dratavo.Radium.Minecraft.MinecraftAddOnService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class MinecraftAddOnServiceClient : System.ServiceModel.ClientBase<IMinecraftAddOnService>, IMinecraftAddOnService {
        
        public MinecraftAddOnServiceClient() {
        }
        
        public MinecraftAddOnServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MinecraftAddOnServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MinecraftAddOnServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MinecraftAddOnServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Dratavo.Minecraft.Models.MinecraftGameVersion GetMinecraftVersion(string key) {
            return base.Channel.GetMinecraftVersion(key);
        }
        
        public Dratavo.Minecraft.Models.MinecraftModLoaderVersion GetModLoader(string key) {
            return base.Channel.GetModLoader(key);
        }
    }
}
