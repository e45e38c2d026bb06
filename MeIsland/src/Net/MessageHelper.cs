/*
 * Extension methods that write and read a MessageType as a single byte, which is the leading byte
 * of each message.
 */
using Bismuth.Framework.Net;

namespace MeIsland.Net
{
    public static class MessageHelper
    {
        public static void Write(this OutgoingMessage message, MessageType messageType)
        {
            message.Write((byte)messageType);
        }

        public static MessageType ReadMessageType(this IncomingMessage message)
        {
            return (MessageType)message.ReadByte();
        }
    }
}
