/*
 * Protobuf-net contract for the household part of a tray item: family size, per-sim records and
 * pending babies.
 */
using ProtoBuf;
using System.ComponentModel;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;

[ProtoContract]
public class TrayHouseholdMetadata
{

    [ProtoMember(1), DefaultValue(0)]
    public uint FamilySize { get; set; }
    /// <summary>
    /// Null when the stream holds no sims; GetFiles reads only the smaller of FamilySize and this
    /// array's length.
    /// </summary>
    [ProtoMember(2)]
    public TraySimMetadata[] SimData { get; set; }
    [ProtoMember(3), DefaultValue(0)]
    public uint PendingBabies { get; set; }
}
