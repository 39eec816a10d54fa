/*
 * A transform as 40 bytes with no lengths: a 12-byte position, a 16-byte rotation and a 12-byte
 * scale. Defaults of scale 1 and rotation W 1 make a new instance the identity transform.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class ObjectTransform : BinaryData
    {
        public Vector3 Position = new Vector3();
        public Quaternion Rotation = new Quaternion();
        public Vector3 Scale = new Vector3 { X = 1f, Y = 1f, Z = 1f };

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Position.Serialize());
            AppendBytes(serializedBytes, Rotation.Serialize());
            AppendBytes(serializedBytes, Scale.Serialize());
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            // Each part is replaced by a new object, so instances held elsewhere stay unchanged.
            Position = new Vector3();
            Position.Deserialize(data, ref offset);
            Rotation = new Quaternion();
            Rotation.Deserialize(data, ref offset);
            Scale = new Vector3();
            Scale.Deserialize(data, ref offset);
        }
    }
}
