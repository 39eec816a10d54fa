/*
 * Carries two strings, Guid and then ObjectGuid; Serialize and Deserialize must keep this order,
 * because the strings are read back one after another from the same advancing offset.
 */
using System;
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class DestructionRequestMessage : BinaryData
    {
        public string Guid;
        public string ObjectGuid;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, ObjectGuid);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
            ObjectGuid = ReadString(data, ref offset);
        }
    }
}
