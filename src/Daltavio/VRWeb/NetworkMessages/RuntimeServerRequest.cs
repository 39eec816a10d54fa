/*
 * Empty payload: it writes and reads no bytes, so a wrapped message carries only its type.
 */
using System;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class RuntimeServerRequest : BinaryData
    {

        public override byte[] Serialize()
        {
            return Array.Empty<byte>();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
        }
    }
}
