using System;

namespace Dratavo.Radium.AddOnSyncFileService
{
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.MessageContractAttribute(WrapperName="SavedGameSyncMessage", WrapperNamespace="http://addonservice.example/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
	public class SavedGameSyncMessage {
		
		[System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.example/")]
		public string ComputerName;
		
		[System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.example/")]
		public System.DateTime DateModified;
		
		[System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.example/")]
		public string FileName;
		
		[System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.example/")]
		public long Fingerprint;
		
		[System.ServiceModel.MessageHeaderAttribute(Namespace="http://addonservice.example/")]
		public int GameID;
		
		[System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://addonservice.example/", Order=0)]
		public System.IO.Stream FileByteStream;
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SavedGameSyncMessage() {
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SavedGameSyncMessage(string ComputerName, System.DateTime DateModified, string FileName, long Fingerprint, int GameID, System.IO.Stream FileByteStream) {
			this.ComputerName = ComputerName;
			this.DateModified = DateModified;
			this.FileName = FileName;
			this.Fingerprint = Fingerprint;
			this.GameID = GameID;
			this.FileByteStream = FileByteStream;
		}
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	public class AddOnSyncFileServiceClient : System.ServiceModel.ClientBase<Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService>, Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService {
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AddOnSyncFileServiceClient()
		{
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AddOnSyncFileServiceClient(string endpointConfigurationName) : 
				base(endpointConfigurationName)
		{
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AddOnSyncFileServiceClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AddOnSyncFileServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
        }
        
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AddOnSyncFileServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress)
		{
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		void Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService.SaveUserBackup(Dratavo.Radium.AddOnSyncFileService.UserBackupMessage request)
		{
			base.Channel.SaveUserBackup(request);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SaveUserBackup(long Fingerprint, int InstanceID, int ScreenHeight, int ScreenWidth, string SessionID, System.IO.Stream FileByteStream)
		{
			UserBackupMessage inValue = new UserBackupMessage();
			inValue.Fingerprint = Fingerprint;
			inValue.InstanceID = InstanceID;
			inValue.ScreenHeight = ScreenHeight;
			inValue.ScreenWidth = ScreenWidth;
			inValue.SessionID = SessionID;
			inValue.FileByteStream = FileByteStream;
			((Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService)(this)).SaveUserBackup(inValue);
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		void Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService.SyncSavedGame(Dratavo.Radium.AddOnSyncFileService.SavedGameSyncMessage request)
		{
			base.Channel.SyncSavedGame(request);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SyncSavedGame(string ComputerName, System.DateTime DateModified, string FileName, long Fingerprint, int GameID, System.IO.Stream FileByteStream)
		{
			SavedGameSyncMessage inValue = new SavedGameSyncMessage();
			inValue.ComputerName = ComputerName;
			inValue.DateModified = DateModified;
			inValue.FileName = FileName;
			inValue.Fingerprint = Fingerprint;
			inValue.GameID = GameID;
			inValue.FileByteStream = FileByteStream;
			((Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService)(this)).SyncSavedGame(inValue);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		void Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService.AddRevision(Dratavo.Radium.AddOnSyncFileService.SavedGameSyncMessage request) {
			base.Channel.AddRevision(request);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void AddRevision(string ComputerName, System.DateTime DateModified, string FileName, long Fingerprint, int GameID, System.IO.Stream FileByteStream)
		{
			SavedGameSyncMessage inValue = new SavedGameSyncMessage();
			inValue.ComputerName = ComputerName;
			inValue.DateModified = DateModified;
			inValue.FileName = FileName;
			inValue.Fingerprint = Fingerprint;
			inValue.GameID = GameID;
			inValue.FileByteStream = FileByteStream;
			((Dratavo.Radium.AddOnSyncFileService.IAddOnSyncFileService)(this)).AddRevision(inValue);
		}
	}
}
