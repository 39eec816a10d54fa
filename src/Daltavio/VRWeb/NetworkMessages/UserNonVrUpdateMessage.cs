/*
 * One non-VR user's state: a Guid string, the UserTransform bytes, then a uint count and that many
 * AnimationInformation entries, read back in the same order.
 */
using System;
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UserNonVrUpdateMessage : BinaryData
    {
        public string Guid;
        public UserTransform Transform;
        public List<AnimationInformation> AnimationInfoQueue = new List<AnimationInformation>();

        /// <summary>
        /// Transform must be set before this is called; MockUser sends six animation entries, so
        /// its count field is 6.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> serialized = new List<byte>();
            AppendBytes(serialized, Guid);
            serialized.AddRange(Transform.Serialize());
            AppendBytes(serialized, (uint)AnimationInfoQueue.Count);
            foreach (var info in AnimationInfoQueue)
            {
                serialized.AddRange(info.Serialize());
            }

            return serialized.ToArray();
        }

        /// <summary>
        /// Replaces Transform with a new instance and clears the list first, so a reused object
        /// ends up holding only the entries just read.
        /// </summary>
        public override void Deserialize(byte[] data, ref int offset)
        {
            Guid = ReadString(data, ref offset);

            Transform = new UserTransform();
            Transform.Deserialize(data, ref offset);

            uint count = ReadBytes<uint>(data, ref offset);
            AnimationInfoQueue.Clear();
            for (int i = 0; i < count; ++i)
            {
                var info = new AnimationInformation();
                info.Deserialize(data, ref offset);
                AnimationInfoQueue.Add(info);
            }
        }
    }
}
