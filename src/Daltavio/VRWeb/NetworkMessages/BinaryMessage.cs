/*
 * Wraps any BinaryData payload with a 2-byte message type so readers can tell message kinds apart:
 * Serialize writes the type and then the payload's bytes, and Deserialize reads them back in the
 * same order.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class BinaryMessage<T> : BinaryData where T : BinaryData, new()
    {
        public MessageType MessageType { get; private set; }
        public T MessagePayload { get; private set; }

        public BinaryMessage(MessageType messageType, T payload)
        {
            MessageType = messageType;
            MessagePayload = payload;
        }

        public override byte[] Serialize()
        {
            List<byte> packet = new List<byte>();

            // Append the MessageType as bytes (2 bytes)
            AppendBytes(packet, (short)MessageType);

            // Append the payload's serialized bytes
            AppendBytes(packet, MessagePayload.Serialize());

            return packet.ToArray();
        }

        /// <summary>
        /// Fills the payload instance given to the constructor instead of creating one, and
        /// overwrites MessageType with the value read; offset ends just past the payload.
        /// </summary>
        public override void Deserialize(byte[] data, ref int offset)
        {
            // Extract the MessageType
            MessageType = (MessageType)ReadBytes<short>(data, ref offset);

            // Extract the payload
            MessagePayload.Deserialize(data, ref offset);
        }
    }
}
