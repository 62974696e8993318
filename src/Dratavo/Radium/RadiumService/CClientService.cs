namespace Dratavo.Radium.RadiumService
{
    using Dratavo.ClientService.Models;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(ConfigurationName="RadiumService.CClientService", Namespace="http://clientservice.dratavo.com/")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface CClientService
    {
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/SaveHardwareProfile", ReplyAction="http://clientservice.dratavo.com/CClientService/SaveHardwareProfileResponse")]
        bool SaveHardwareProfile(HardwareProfile profile);
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/SaveUsageProfile", ReplyAction="http://clientservice.dratavo.com/CClientService/SaveUsageProfileResponse")]
        bool SaveUsageProfile(UsageProfile profile);
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/StartServiceBuild", ReplyAction="http://clientservice.dratavo.com/CClientService/StartServiceBuildResponse")]
        void StartServiceBuild();
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/GetUserGrants", ReplyAction="http://clientservice.dratavo.com/CClientService/GetUserGrantsResponse")]
        List<UserGrant> GetUserGrants(string apiKey);
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/GetUserGrantsPaged", ReplyAction="http://clientservice.dratavo.com/CClientService/GetUserGrantsPagedResponse")]
        UserGrantResponse GetUserGrantsPaged(string apiKey, int pageSize, int pageNumber);
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/AddUserGrant", ReplyAction="http://clientservice.dratavo.com/CClientService/AddUserGrantResponse")]
        UserGrantStatus AddUserGrant(string apiKey, int createdByUserID, int grantedUserID, System.DateTime dateCreated);
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/HealthCheck", ReplyAction="http://clientservice.dratavo.com/CClientService/HealthCheckResponse")]
        string HealthCheck();
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/TestDatababaseReadSpeed", ReplyAction="http://clientservice.dratavo.com/CClientService/TestDatababaseReadSpeedResponse")]
        string TestDatababaseReadSpeed();
        [OperationContract(Action="http://clientservice.dratavo.com/CClientService/GetOrClaimGameKey", ReplyAction="http://clientservice.dratavo.com/CClientService/GetOrClaimGameKeyResponse")]
        GameKeyResult GetOrClaimGameKey(int campaignID);
    }
}
