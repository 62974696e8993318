#pragma warning disable 1591

namespace Dratavo.Radium.AddOnSyncFileService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://addonservice.example/", ConfigurationName="AddOnSyncFileService.IAddOnSyncFileService")]
    public interface IAddOnSyncFileService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="SaveUserBackup")]
        void SaveUserBackup(UserBackupMessage request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="SyncSavedGame")]
        void SyncSavedGame(SavedGameSyncMessage request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="AddRevision")]
        void AddRevision(SavedGameSyncMessage request);
    }
}


#pragma warning restore 1591
