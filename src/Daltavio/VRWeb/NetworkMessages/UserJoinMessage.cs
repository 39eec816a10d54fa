/*
 * Three length-prefixed strings (Guid, AvatarLink, AvatarModel), then the start position as 12
 * bytes without a length, then IsTransferred as one byte. With three empty strings a message is 4
 * + 4 + 4 + 12 + 1 = 25 bytes.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserJoinMessage : BinaryData
    {
        public string Guid;
        public string AvatarLink;
        public string AvatarModel;
        public Vector3 StartPosition = new Vector3();
        public bool IsTransferred;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, AvatarLink);
            AppendBytes(serializedBytes, AvatarModel);
            AppendBytes(serializedBytes, StartPosition.Serialize());
            AppendBytes(serializedBytes, IsTransferred);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
            AvatarLink = ReadString(data, ref offset);
            AvatarModel = ReadString(data, ref offset);
            // A new Vector3 is read in, so one held elsewhere is not changed.
            StartPosition = new Vector3();
            StartPosition.Deserialize(data, ref offset);
            IsTransferred = ReadBytes<bool>(data, ref offset);
        }
    }
}
