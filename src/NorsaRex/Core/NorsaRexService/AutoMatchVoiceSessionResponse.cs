namespace NorsaRex.Core.NorsaRexService {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	/// <summary>
	/// Response manifest detailing the results of a player's AutoMatch voice session request.
	/// </summary>
	[Serializable]
	[DataContract(Name = "AutoMatchVoiceSessionResponse", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	public class AutoMatchVoiceSessionResponse : IExtensibleDataObject, INotifyPropertyChanged {
		[NonSerialized]
		private ExtensionDataObject extensionData;

		[OptionalField]
		private Int32? gameID;

		[OptionalField]
		private Int32 hostID;

		[OptionalField]
		private String hostName;

		[OptionalField]
		private String ipAddress;

		[OptionalField]
		private String instanceCode;

		[OptionalField]
		private String inviteUrl;

		[OptionalField]
		private Int32 port;

		[OptionalField]
		private String regionName;

		[OptionalField]
		private AutoMatchVoiceSessionStatus status;

		[OptionalField]
		private String statusMessage;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return this.extensionData; }
			set { this.extensionData = value; }
		}

		[DataMember]
		public Int32? GameID {
			get { return this.gameID; }
			set {
				if (!this.gameID.Equals(value)) {
					this.gameID = value;
					this.RaisePropertyChanged(nameof(GameID));
				}
			}
		}

		[DataMember]
		public Int32 HostID {
			get { return this.hostID; }
			set {
				if (!this.hostID.Equals(value)) {
					this.hostID = value;
					this.RaisePropertyChanged(nameof(HostID));
				}
			}
		}

		[DataMember]
		public String HostName {
			get { return this.hostName; }
			set {
				if (!Object.ReferenceEquals(this.hostName, value)) {
					this.hostName = value;
					this.RaisePropertyChanged(nameof(HostName));
				}
			}
		}

		[DataMember]
		public String IPAddress {
			get { return this.ipAddress; }
			set {
				if (!Object.ReferenceEquals(this.ipAddress, value)) {
					this.ipAddress = value;
					this.RaisePropertyChanged(nameof(IPAddress));
				}
			}
		}

		[DataMember]
		public String InstanceCode {
			get { return this.instanceCode; }
			set {
				if (!Object.ReferenceEquals(this.instanceCode, value)) {
					this.instanceCode = value;
					this.RaisePropertyChanged(nameof(InstanceCode));
				}
			}
		}

		[DataMember]
		public String InviteUrl {
			get { return this.inviteUrl; }
			set {
				if (!Object.ReferenceEquals(this.inviteUrl, value)) {
					this.inviteUrl = value;
					this.RaisePropertyChanged(nameof(InviteUrl));
				}
			}
		}

		[DataMember]
		public Int32 Port {
			get { return this.port; }
			set {
				if (!this.port.Equals(value)) {
					this.port = value;
					this.RaisePropertyChanged(nameof(Port));
				}
			}
		}

		[DataMember]
		public String RegionName {
			get { return this.regionName; }
			set {
				if (!Object.ReferenceEquals(this.regionName, value)) {
					this.regionName = value;
					this.RaisePropertyChanged(nameof(RegionName));
				}
			}
		}

		[DataMember]
		public AutoMatchVoiceSessionStatus Status {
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

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	} //End Class AutoMatchVoiceSessionResponse
} //End Namespace NorsaRex.Core.NorsaRexService
