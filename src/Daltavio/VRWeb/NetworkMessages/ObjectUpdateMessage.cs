/*
 * Pairs an object's GUID string with its ObjectTransform; Serialize writes the GUID and then the
 * transform through AppendBytes, and Deserialize reads them back in that order.
 */
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class ObjectUpdateMessage : BinaryData
    {
        public string ObjectGuid;
        public ObjectTransform Transform;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, ObjectGuid);
            AppendBytes(serializedBytes, Transform.Serialize());
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            ObjectGuid = ReadString(data, ref offset);
            // A fresh ObjectTransform is created on every read, so Transform stays null until the
            // first Deserialize or an explicit assignment.
            Transform = new ObjectTransform();
            Transform.Deserialize(data, ref offset);
        }
    }
}
