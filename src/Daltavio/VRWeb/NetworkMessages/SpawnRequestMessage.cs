/*
 * Serializes two strings, Guid and AssetGuid, followed by the raw ObjectTransform bytes, and
 * Deserialize reads the same sequence back. Transform must be set before Serialize is called, and
 * Deserialize replaces it with a new instance.
 */
using System;
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class SpawnRequestMessage : BinaryData
    {
        public string Guid;
        public string AssetGuid;
        public ObjectTransform Transform;

        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            AppendBytes(serializedBytes, Guid);
            AppendBytes(serializedBytes, AssetGuid);
            serializedBytes.AddRange(Transform.Serialize());
            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);
            AssetGuid = ReadString(data, ref offset);
            Transform = new ObjectTransform();
            Transform.Deserialize(data, ref offset);
        }
    }
}
