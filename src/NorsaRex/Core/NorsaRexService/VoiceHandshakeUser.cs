/*
 * Data contract for one user taking part in a voice handshake: user id, display name, a timestamp,
 * and the Declined and IsRecent flags. Every field is optional, so a message that omits a member
 * deserializes with that member at its default (false, null, zero or DateTime.MinValue) and no
 * error. Unknown members from the service survive a round trip through ExtensionData. Each setter
 * raises PropertyChanged only when its own change test detects a new value. Subscriptions use the
 * same lock-free add and remove as the other response types.
 */
#pragma warning disable 1591

namespace NorsaRex.Core.NorsaRexService {
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="VoiceHandshakeUser", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Models")]
    [global::System.SerializableAttribute()]
    public partial class VoiceHandshakeUser : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Excluded from [Serializable] formatter output; the data contract serializer reads and
        /// writes it through the ExtensionData property.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField on this and the following fields allows older binary streams that lack
        /// them.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DeclinedField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DisplayNameField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsRecentField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime TimestampField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int UserIDField;

        /// <summary>
        /// Event backing field, replaced only through compare-and-swap in the accessors.
        /// </summary>
        private global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged_;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Declined {
            get {
                return this.DeclinedField;
            }
            set {
                // Value comparison on bool: writing the same flag twice raises the event once at
                // most.
                if ((this.DeclinedField.Equals(value) != true)) {
                    this.DeclinedField = value;
                    this.RaisePropertyChanged("Declined");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DisplayName {
            get {
                return this.DisplayNameField;
            }
            set {
                // Compared by reference, not by content: assigning a different string instance
                // with the same characters, such as one built at runtime, still stores it and
                // raises PropertyChanged; assigning null when the field is already null does not.
                if ((object.ReferenceEquals(this.DisplayNameField, value) != true)) {
                    this.DisplayNameField = value;
                    this.RaisePropertyChanged("DisplayName");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRecent {
            get {
                return this.IsRecentField;
            }
            set {
                if ((this.IsRecentField.Equals(value) != true)) {
                    this.IsRecentField = value;
                    this.RaisePropertyChanged("IsRecent");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Timestamp {
            get {
                return this.TimestampField;
            }
            set {
                // DateTime.Equals compares ticks only and ignores Kind, so replacing a Utc value
                // with a Local value of the same ticks leaves the field unchanged and raises no
                // event.
                if ((this.TimestampField.Equals(value) != true)) {
                    this.TimestampField = value;
                    this.RaisePropertyChanged("Timestamp");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int UserID {
            get {
                return this.UserIDField;
            }
            set {
                // An int that stays the same, including 0 over the default 0, raises nothing.
                if ((this.UserIDField.Equals(value) != true)) {
                    this.UserIDField = value;
                    this.RaisePropertyChanged("UserID");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp = this.PropertyChanged_;
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp2;
                // Combine with a snapshot and publish only if the field still holds it; a swap by
                // another thread triggers a retry with the newer delegate.
                do {
                    PropertyChanged__temp2 = PropertyChanged__temp;
                    global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp3 = ((global::System.ComponentModel.PropertyChangedEventHandler)(global::System.Delegate.Combine(PropertyChanged__temp2, value)));
                    PropertyChanged__temp = global::System.Threading.Interlocked.CompareExchange(ref this.PropertyChanged_, PropertyChanged__temp3, PropertyChanged__temp2);
                }
                while ((PropertyChanged__temp != PropertyChanged__temp2));
            }
            remove {
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp = this.PropertyChanged_;
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp2;
                // Mirror of add: detaching an absent handler is a no-op, and detaching the last
                // one nulls the field.
                do {
                    PropertyChanged__temp2 = PropertyChanged__temp;
                    global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp3 = ((global::System.ComponentModel.PropertyChangedEventHandler)(global::System.Delegate.Remove(PropertyChanged__temp2, value)));
                    PropertyChanged__temp = global::System.Threading.Interlocked.CompareExchange(ref this.PropertyChanged_, PropertyChanged__temp3, PropertyChanged__temp2);
                }
                while ((PropertyChanged__temp != PropertyChanged__temp2));
            }
        }
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void RaisePropertyChanged(string propertyName) {
            // Read into a local once, so a concurrent removal between the check and the call
            // cannot cause a null invocation.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged_;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
