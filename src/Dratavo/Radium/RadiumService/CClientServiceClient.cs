using System;

namespace Dratavo.Radium.RadiumService
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	public class CClientServiceClient : System.ServiceModel.ClientBase<Dratavo.Radium.RadiumService.CClientService>, Dratavo.Radium.RadiumService.CClientService
	{
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CClientServiceClient()
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CClientServiceClient(string endpointConfigurationName) : 
				base(endpointConfigurationName)
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CClientServiceClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CClientServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CClientServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress)
		{
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool SaveHardwareProfile(Dratavo.ClientService.Models.HardwareProfile profile)
		{
			return base.Channel.SaveHardwareProfile(profile);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool SaveUsageProfile(Dratavo.ClientService.Models.UsageProfile profile)
		{
			return base.Channel.SaveUsageProfile(profile);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void StartServiceBuild()
		{
            base.Channel.StartServiceBuild();
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<Dratavo.ClientService.Models.UserGrant> GetUserGrants(string apiKey)
		{
            return base.Channel.GetUserGrants(apiKey);
		}
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dratavo.ClientService.Models.UserGrantResponse GetUserGrantsPaged(string apiKey, int pageSize, int pageNumber)
		{
			return base.Channel.GetUserGrantsPaged(apiKey, pageSize, pageNumber);
		}
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dratavo.ClientService.Models.UserGrantStatus AddUserGrant(string apiKey, int createdByUserID, int grantedUserID, System.DateTime dateCreated)
		{
			return base.Channel.AddUserGrant(apiKey, createdByUserID, grantedUserID, dateCreated);
		}
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string HealthCheck()
		{
			return base.Channel.HealthCheck();
		}
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string TestDatababaseReadSpeed()
		{
			return base.Channel.TestDatababaseReadSpeed();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dratavo.ClientService.Models.GameKeyResult GetOrClaimGameKey(int campaignID)
		{
			return base.Channel.GetOrClaimGameKey(campaignID);
		}
	}
}
