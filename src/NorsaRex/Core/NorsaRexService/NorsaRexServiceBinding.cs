namespace NorsaRex.Core.NorsaRexService
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;

    [DataContract(Name = "AutoMatchHandshakeStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public enum AutoMatchHandshakeStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        Error = 2
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "AutoMatchVoiceSessionStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum AutoMatchVoiceSessionStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        Error = 2,
        [EnumMember]
        IncompatibleClient = 3
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "BasicVoiceServiceStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum BasicVoiceServiceStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        Forbidden = 2,
        [EnumMember]
        NotFound = 3,
        [EnumMember]
        Failed = 4,
        [EnumMember]
        Error = 5
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "CreateVoiceSessionStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    public enum CreateVoiceSessionStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        AlreadyExists = 2,
        [EnumMember]
        Error = 3,
        [EnumMember]
        IncompatibleClient = 4,
        [EnumMember]
        Throttled = 5,
        [EnumMember]
        NoHostsAvailable = 6
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "FailoverStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.HostManagement.Models")]
    public enum FailoverStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        Failed = 2,
        [EnumMember]
        Error = 3
    }

    [DataContract(Name = "FindVoiceSessionStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public enum FindVoiceSessionStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        NotFound = 2,
        [EnumMember]
        Error = 3
    }

    [DataContract(Name = "GetVoiceSessionStatus", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public enum GetVoiceSessionStatus
    {
        [EnumMember]
        Successful = 1,
        [EnumMember]
        NotFound = 2,
        [EnumMember]
        Error = 3,
        [EnumMember]
        IncompatibleClient = 4,
        [EnumMember]
        Throttled = 5
    }
}
