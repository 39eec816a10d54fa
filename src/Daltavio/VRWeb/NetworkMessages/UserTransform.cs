/*
 * A user's pose as a 12-byte position followed by a 16-byte rotation, 28 bytes with no lengths; a
 * new instance sits at the origin with the identity rotation.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserTransform : BinaryData
    {
        public Vector3 Position = new Vector3();
        public Quaternion Rotation = new Quaternion();

        public UserTransform()
        {
        }

        public UserTransform(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            // Copies the Unity values into network parts; later changes to the Unity transform are
            // not seen.
            Position = Vector3.FromUnityVector(position);
            Rotation = Quaternion.FromUnityQuaternion(rotation);
        }

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Position.Serialize());
            AppendBytes(serializedBytes, Rotation.Serialize());
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            // Parts are replaced, not filled in place.
            Position = new Vector3();
            Position.Deserialize(data, ref offset);
            Rotation = new Quaternion();
            Rotation.Deserialize(data, ref offset);
        }
    }
}
