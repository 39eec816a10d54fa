/*
 * A message holding one error text as a length-prefixed UTF-8 string; a null ErrorMessage goes out
 * empty and reads back as empty.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class Error : BinaryData
    {
        public string ErrorMessage;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, ErrorMessage);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            ErrorMessage = ReadString(data, ref offset);
        }
    }
}
