/*
 * Data contract holding the result of declining an auto match as a single Status value, serialized
 * under the contract name and namespace given in its attributes. Through IExtensibleDataObject,
 * members the service sends that this type does not declare are kept in ExtensionData and written
 * back on reserialization. Setting Status raises PropertyChanged only when the value really
 * changes. Handlers are attached and detached without locks, so subscribers on different threads
 * cannot lose each other's registrations.
 */
#pragma warning disable 1591

namespace NorsaRex.Core.NorsaRexService {
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="DeclineAutoMatchResponse", Namespace="http://schemas.datacontract.org/2004/07/NorsaRex.Service.Responses")]
    [global::System.SerializableAttribute()]
    public partial class DeclineAutoMatchResponse : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Skipped by [Serializable]-style formatters; the data contract serializer reaches it
        /// through the ExtensionData property instead.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets a binary stream without this field still deserialize, leaving Status
        /// at its default value.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private DeclineAutoMatchStatus StatusField;

        /// <summary>
        /// Backing delegate for the event; the accessors below only replace it by atomic
        /// compare-and-swap.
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
        public DeclineAutoMatchStatus Status {
            get {
                return this.StatusField;
            }
            set {
                // Assigning the status already held changes nothing and raises no event.
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp = this.PropertyChanged_;
                global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged__temp2;
                // Combine with the snapshot, then install the result only if the field still holds
                // that snapshot. If another thread swapped it in the meantime, retry from the
                // newer value, so no concurrent subscription is overwritten.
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
                // Same retry loop as add. Removing a handler that was never added leaves the list
                // as it was, and removing the last handler sets the field back to null.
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
            // Reads the field once into a local, so an unsubscribe on another thread between the
            // null check and the call cannot leave a null delegate to invoke.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged_;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
