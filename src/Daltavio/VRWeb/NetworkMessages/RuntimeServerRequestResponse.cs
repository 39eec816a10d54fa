using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    /// <summary>
    /// The entrance server's answer: the runtime server's address as "scheme://host:port".
    /// </summary>
    public class RuntimeServerRequestResponse : BinaryData
    {
        public string Url;

        /// <summary>
        /// Sent as a single length-prefixed UTF-8 string. A null Url goes out as empty and reads
        /// back as "" rather than null.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Url);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Url = ReadString(data, ref offset);
        }
    }
}
