/*
 * Reads a message's type from its first two bytes without moving any offset, so a caller can
 * choose the payload type before deserializing.
 */
using System;
namespace Daltavio.VRWeb.NetworkMessages
{
    public static class MessageFactory
    {
        public static MessageType GetMessageTypeFromBytes(byte[] data)
        {
            // Fewer than two bytes throws; any other short is returned as a MessageType, even one
            // with no named member.
            if (data.Length < 2)
            {
                throw new ArgumentException("Invalid message data: too short to contain message type");
            }

            // The message type is the first 2 bytes
            return (MessageType)BitConverter.ToInt16(data, 0);
        }
    }
}
