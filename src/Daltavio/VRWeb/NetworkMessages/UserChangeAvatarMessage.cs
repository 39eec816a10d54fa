/*
 * Three length-prefixed UTF-8 strings in the order Guid, AvatarLink, AvatarModel; Deserialize
 * reads them in the same order, and a null field is sent as empty.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserChangeAvatarMessage : BinaryData
    {
        public string Guid;
        public string AvatarLink;
        public string AvatarModel;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, AvatarLink);
            AppendBytes(serializedBytes, AvatarModel);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            // Each string's length field tells ReadString where the next one begins.
            Guid = ReadString(data, ref offset);
            AvatarLink = ReadString(data, ref offset);
            AvatarModel = ReadString(data, ref offset);
        }
    }
}
