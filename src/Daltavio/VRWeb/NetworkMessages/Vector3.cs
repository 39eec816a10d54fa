/*
 * A vector as three floats, 12 bytes, written and read in the order X, Y, Z; a new instance is the
 * zero vector.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class Vector3 : BinaryData
    {
        public float X;
        public float Y;
        public float Z;

        public static Vector3 FromUnityVector(UnityEngine.Vector3 vector)
        {
            // Copies the Unity vector's components; later changes to that vector are not seen.
            return new Vector3 { X = vector.x, Y = vector.y, Z = vector.z };
        }

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, X);
            AppendBytes(serializedBytes, Y);
            AppendBytes(serializedBytes, Z);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            X = ReadBytes<float>(data, ref offset);
            Y = ReadBytes<float>(data, ref offset);
            Z = ReadBytes<float>(data, ref offset);
        }
    }
}
