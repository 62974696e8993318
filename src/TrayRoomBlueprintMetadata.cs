/*
 * Protobuf-net contract for the room part of a tray item, storing its type, size, price and height
 * values as unsigned integers.
 */
using System.ComponentModel;
using ProtoBuf;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::ProtoBuf;

[ProtoContract]
public class TrayRoomBlueprintMetadata
{
    /// <summary>
    /// The ProtoMember numbers are the field tags in the serialized data, so renumbering any of
    /// them stops existing tray items from filling these properties.
    /// </summary>
    [ProtoMember(1), DefaultValue(0)]
    public uint RoomType { get; set; }
    [ProtoMember(2), DefaultValue(0)]
    public uint SizeX { get; set; }
    [ProtoMember(3), DefaultValue(0)]
    public uint SizeZ { get; set; }
    [ProtoMember(4), DefaultValue(0)]
    public uint PriceValue { get; set; }
    [ProtoMember(5), DefaultValue(0)]
    public uint Height { get; set; }
    [ProtoMember(6), DefaultValue(0)]
    public uint PriceLevel { get; set; }
    [ProtoMember(7), DefaultValue(0)]
    public uint RoomTypeStringkey { get; set; }
}
