/*
 * Event argument that carries one Message to event handlers.
 */
using System;

namespace NorsaRex.ClientAPI.ProtoMQ
{
    public class MessageNotificationArgs : EventArgs
    {
        public Message Message;

        public MessageNotificationArgs(Message message)
        {
            Message = message;
        }
    }
}
