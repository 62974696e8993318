namespace Dratavo.Radium.AddOnSyncFileService
{
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UserBackupMessage", WrapperNamespace="http://addonservice.dratavo.com/", IsWrapped=true)]
    public class UserBackupMessage
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.dratavo.com/")]
        public long Fingerprint;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.dratavo.com/")]
        public int InstanceID;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.dratavo.com/")]
        public int ScreenHeight;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.dratavo.com/")]
        public int ScreenWidth;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.dratavo.com/")]
        public string SessionID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://addonservice.dratavo.com/", Order=0)]
        public System.IO.Stream FileByteStream;

        public UserBackupMessage()
        {
        }

        public UserBackupMessage(long Fingerprint, int InstanceID, int ScreenHeight, int ScreenWidth, string SessionID, System.IO.Stream FileByteStream)
        {
            this.Fingerprint = Fingerprint;
            this.InstanceID = InstanceID;
            this.ScreenHeight = ScreenHeight;
            this.ScreenWidth = ScreenWidth;
            this.SessionID = SessionID;
            this.FileByteStream = FileByteStream;
        }
    }
}
