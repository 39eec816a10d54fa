/*
 * Carries one user's Guid as a length-prefixed UTF-8 string; a null Guid goes out empty and reads
 * back as an empty string.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserDisconnectMessage : BinaryData
    {
        public string Guid;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
        }
    }
}
