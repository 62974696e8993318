namespace NorsaRex.Core.NorsaRexService {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	/// <summary>
	/// Response manifest detailing the results of an AutoMatch server handshake.
	/// </summary>
	[Serializable]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name = "AutoMatchHandshakeResponse", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
	public class AutoMatchHandshakeResponse : IExtensibleDataObject, INotifyPropertyChanged {
		[NonSerialized]
		private ExtensionDataObject extensionData;

		[OptionalField]
		private String existingInstanceCode;

		[OptionalField]
		private String existingInviteCode;

		[OptionalField]
		private Boolean hasMatches;

		[OptionalField]
		private Int32 playerCount;

		[OptionalField]
		private AutoMatchHandshakeStatus status;

		[OptionalField]
		private String statusMessage;

		[OptionalField]
		private VoiceHandshakeUser[] users;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return this.extensionData; }
			set { this.extensionData = value; }
		}

		[DataMember]
		public String ExistingInstanceCode {
			get { return this.existingInstanceCode; }
			set {
				if (!Object.ReferenceEquals(this.existingInstanceCode, value)) {
					this.existingInstanceCode = value;
					this.RaisePropertyChanged(nameof(ExistingInstanceCode));
				}
			}
		}

		[DataMember]
		public String ExistingInviteCode {
			get { return this.existingInviteCode; }
			set {
				if (!Object.ReferenceEquals(this.existingInviteCode, value)) {
					this.existingInviteCode = value;
					this.RaisePropertyChanged(nameof(ExistingInviteCode));
				}
			}
		}

		[DataMember]
		public Boolean HasMatches {
			get { return this.hasMatches; }
			set {
				if (!this.hasMatches.Equals(value)) {
					this.hasMatches = value;
					this.RaisePropertyChanged(nameof(HasMatches));
				}
			}
		}

		[DataMember]
		public Int32 PlayerCount {
			get { return this.playerCount; }
			set {
				if (!this.playerCount.Equals(value)) {
					this.playerCount = value;
					this.RaisePropertyChanged(nameof(PlayerCount));
				}
			}
		}

		[DataMember]
		public AutoMatchHandshakeStatus Status {
			get { return this.status; }
			set {
				if (!this.status.Equals(value)) {
					this.status = value;
					this.RaisePropertyChanged(nameof(Status));
				}
			}
		}

		[DataMember]
		public String StatusMessage {
			get { return this.statusMessage; }
			set {
				if (!Object.ReferenceEquals(this.statusMessage, value)) {
					this.statusMessage = value;
					this.RaisePropertyChanged(nameof(StatusMessage));
				}
			}
		}

		[DataMember]
		public VoiceHandshakeUser[] Users {
			get { return this.users; }
			set {
				if (this.users != value) {
					this.users = value;
					this.RaisePropertyChanged(nameof(Users));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	} //End Class AutoMatchHandshakeResponse
} //End Namespace NorsaRex.Core.NorsaRexService
