namespace Dratavo.Radium.WowDB
{
    using DratavoAudioManager.Common;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    #region "Interfaces"
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName="WowDB.IWowDbService")]
    public interface IWowDbService
    {
        [OperationContract(Action="http://tempuri.org/IWowDbService/CanUploadFile", ReplyAction="http://tempuri.org/IWowDbService/CanUploadFileResponse")]
        CanUploadResponse CanUploadFile(int userId);
        [OperationContract(Action="UploadDbFile", IsOneWay=true)]
        void UploadDbFile(UploadDbFileMessage request);
    }
    #endregion // Interfaces
}
