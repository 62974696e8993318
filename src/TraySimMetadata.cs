/*
 * Protobuf-net contract for one sim in a household tray item, holding the sim's names, id, gender
 * and aspiration id.
 */
using ProtoBuf;
using System.ComponentModel;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;

[ProtoContract]
public class TraySimMetadata
{
    [ProtoMember(3), DefaultValue(null)]
    public string FirstName { get; set; }
    [ProtoMember(4), DefaultValue(null)]
    public string LastName { get; set; }
    /// <summary>
    /// GetFiles writes this id as 16 hex digits into the name of the sim's .sgi image.
    /// </summary>
    [ProtoMember(5), DefaultValue(0)]
    public ulong Id { get; set; }
    [ProtoMember(6), DefaultValue(0)]
    public SimGender Gender { get; set; }
    [ProtoMember(7), DefaultValue(0)]
    public ulong AspirationId { get; set; }
}
