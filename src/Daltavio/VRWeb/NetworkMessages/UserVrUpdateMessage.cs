/*
 * One user's VR pose: the Guid string, then six 28-byte transforms for body, head, hands and feet,
 * in a fixed order that Deserialize repeats. For a 36-character Guid that is 4 + 36 + 6 × 28 = 208
 * bytes.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserVrUpdateMessage : BinaryData
    {
        public string Guid;
        /// <summary>
        /// Every transform starts as a new instance, so Serialize works on a fresh message without
        /// null checks; only Guid may be null, and it goes out empty.
        /// </summary>
        public UserTransform Transform = new UserTransform();
        public UserTransform HeadTransform = new UserTransform();
        public UserTransform LeftHandTransform = new UserTransform();
        public UserTransform RightHandTransform = new UserTransform();
        public UserTransform LeftFeetTransform = new UserTransform();
        public UserTransform RightFeetTransform = new UserTransform();

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, Transform.Serialize());
            AppendBytes(serializedBytes, HeadTransform.Serialize());
            AppendBytes(serializedBytes, LeftHandTransform.Serialize());
            AppendBytes(serializedBytes, RightHandTransform.Serialize());
            AppendBytes(serializedBytes, LeftFeetTransform.Serialize());
            AppendBytes(serializedBytes, RightFeetTransform.Serialize());
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
            // The six reads must keep the write order, since the parts carry no lengths to tell
            // them apart.
            Transform = ReadTransform(data, ref offset);
            HeadTransform = ReadTransform(data, ref offset);
            LeftHandTransform = ReadTransform(data, ref offset);
            RightHandTransform = ReadTransform(data, ref offset);
            LeftFeetTransform = ReadTransform(data, ref offset);
            RightFeetTransform = ReadTransform(data, ref offset);
        }

        /// <summary>
        /// Returns a new transform read from offset, advancing it by 28.
        /// </summary>
        private static UserTransform ReadTransform(byte[] data, ref int offset)
        {
            UserTransform transform = new UserTransform();
            transform.Deserialize(data, ref offset);
            return transform;
        }
    }
}
