using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    /// <summary>
    /// The runtime server's answer to a user's join: the user is in.
    /// </summary>
    public class UserJoinedMessage : BinaryData
    {
        public string Guid;

        /// <summary>
        /// Carries only the Guid as one length-prefixed string. A null Guid reads back as "" rather
        /// than null.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
        }
    }
}
