/*
 * Three enums for voice: the connection lifecycle state, the status of creating, joining or
 * connecting a session, and the state of an invite. All use implicit values from 0, so the first
 * member of each, Disconnected or None, is its default.
 */
namespace Dratavo.Radium.Voice
{
    using System;

    public enum VoiceManagerState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Failover,
        ChangingSession,
        Disposed
    }

    public enum VoiceManagerStatus
    {
        None,
        Creating,
        AlreadyExists,
        Created,
        Joining,
        NotFound,
        Full,
        NameTaken,
        Joined,
        Connecting,
        Connected,
        Timeout,
        Throttled,
        ClientOutOfDate,
        Error,
        Exception
    }

    public enum VoiceInviteStatus
    {
        None,
        Pending,
        Declined,
        NoAnswer
    }
}
