/*
 * A rotation as four floats, 16 bytes, in the order X, Y, Z, W; W defaults to 1, so a new instance
 * is the identity rotation (0, 0, 0, 1).
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class Quaternion : BinaryData
    {
        public float X;
        public float Y;
        public float Z;
        public float W = 1f;

        public static Quaternion FromUnityQuaternion(UnityEngine.Quaternion quaternion)
        {
            // Copies Unity's components one to one, with no normalising.
            return new Quaternion { X = quaternion.x, Y = quaternion.y, Z = quaternion.z, W = quaternion.w };
        }

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, X);
            AppendBytes(serializedBytes, Y);
            AppendBytes(serializedBytes, Z);
            AppendBytes(serializedBytes, W);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            // Must follow the write order X, Y, Z, W, or the components swap.
            X = ReadBytes<float>(data, ref offset);
            Y = ReadBytes<float>(data, ref offset);
            Z = ReadBytes<float>(data, ref offset);
            W = ReadBytes<float>(data, ref offset);
        }
    }
}
