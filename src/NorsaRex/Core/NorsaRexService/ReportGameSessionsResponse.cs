namespace NorsaRex.Core.NorsaRexService {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	/// <summary>
	/// Response manifest detailing the result of reporting game sessions.
	/// </summary>
	[Serializable]
	[DataContract(Name = "ReportGameSessionsResponse", Namespace = "http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
	[DebuggerStepThrough]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	public class ReportGameSessionsResponse : IExtensibleDataObject, INotifyPropertyChanged {
		[NonSerialized]
		private ExtensionDataObject extensionData;

		[OptionalField]
		private bool successful;

		[Browsable(false)]
		public ExtensionDataObject ExtensionData {
			get { return this.extensionData; }
			set { this.extensionData = value; }
		}

		[DataMember]
		public bool Successful {
			get { return this.successful; }
			set {
				if (!this.successful.Equals(value)) {
					this.successful = value;
					this.RaisePropertyChanged(nameof(Successful));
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
	} //End Class ReportGameSessionsResponse
} //End Namespace NorsaRex.Core.NorsaRexService
