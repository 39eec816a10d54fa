/*
 * An animation parameter's hash and value as 8 bytes: the int hash, then the float value, read
 * back in the same order.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class AnimationInformation : BinaryData
    {
        public int ParameterHash;
        public float Value;

        /// <summary>
        /// Lets a receiver create an empty instance and fill it through Deserialize.
        /// </summary>
        public AnimationInformation()
        {
        }

        public AnimationInformation(int parameterHash, float value)
        {
            ParameterHash = parameterHash;
            Value = value;
        }

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, ParameterHash);
            AppendBytes(serializedBytes, Value);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            ParameterHash = ReadBytes<int>(data, ref offset);
            Value = ReadBytes<float>(data, ref offset);
        }
    }
}
