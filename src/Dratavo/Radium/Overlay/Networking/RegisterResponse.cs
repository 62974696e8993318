/*
 * Carries one Guid back to a caller as a WCF data contract; only members marked DataMember are
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.Radium.Overlay.Networking
{
    [DataContract]
    public class RegisterResponse
    {
        [DataMember]
        public Guid Id { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set; }
    }

}
