/*
 * Protobuf-net contract for a tray item's metadata: its id, type and display text, plus a nested
 * SpecificData that holds the blueprint, household and room parts.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::ProtoBuf;

[ProtoContract]
public class TrayMetadata
{
    [ProtoMember(1), DefaultValue(0)]
    public ulong Id { get; set; }
    [ProtoMember(2), DefaultValue(0)]
    public ExchangeItemTypes Type { get; set; }
    [ProtoMember(4), DefaultValue(null)]
    public string Name { get; set; }
    [ProtoMember(5), DefaultValue(null)]
    public string Description { get; set; }
    [ProtoMember(7), DefaultValue(null)]
    public string CreatorName { get; set; }
    /// <summary>
    /// Any combination of the three parts may be set; TryFixItemType reads household data together
    /// with blueprint or room data as AllTypes.
    /// </summary>
    [ProtoContract]
    public class SpecificData
    {
        [ProtoMember(1), DefaultValue(null)]
        public TrayBlueprintMetadata BpMetadata { get; set; }
        [ProtoMember(2), DefaultValue(null)]
        public TrayHouseholdMetadata HhMetadata { get; set; }
        [ProtoMember(7), DefaultValue(null)]
        public TrayRoomBlueprintMetadata RoMetadata { get; set; }
    }
    /// <summary>
    /// Null when the stream lacks this field; Open then installs one through TryFixMetadata.
    /// </summary>
    [ProtoMember(10), DefaultValue(null)]
    public SpecificData Metadata { get; set; }
}
