/*
 * Protobuf-net contract for the blueprint part of a tray item, holding its thumbnail count and
 * ground floor index.
 */
using System.ComponentModel;
using ProtoBuf;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::ProtoBuf;

[ProtoContract]
public class TrayBlueprintMetadata
{

    [ProtoMember(9), DefaultValue(1L)]
    public uint NumThumbnails { get; set; }
    [ProtoMember(12), DefaultValue(2L)]
    public uint GroundFloorIndex { get; set; }

    /// <summary>
    /// Sets the same values that the DefaultValue attributes name, so fields left out of the stream
    /// deserialize as 1 and 2 rather than 0.
    /// </summary>
    public TrayBlueprintMetadata()
    {
        NumThumbnails = 1;
        GroundFloorIndex = 2;
    }
}
