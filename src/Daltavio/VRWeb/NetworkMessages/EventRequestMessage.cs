/*
 * Carries three strings, written and read in the fixed order Guid, EventId, EventPayload.
 */
using System;
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class EventRequestMessage : BinaryData
    {
        public string Guid;
        public string EventId;
        public string EventPayload;
        public override byte[] Serialize()
        {
            var serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, EventId);
            AppendBytes(serializedBytes, EventPayload);
            return serializedBytes.ToArray();
        }

        /// <summary>
        /// Each string is read from where the previous one ended, so changing the field order on
        /// only one side would swap the values.
        /// </summary>
        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
            EventId = ReadString(data, ref offset);
            EventPayload = ReadString(data, ref offset);
        }
    }
}
