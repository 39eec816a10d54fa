/*
 * Snapshot of a whole runtime: the tick rate, the update of every VR and non-VR user, each
 * object's GUID and transform, and a list of event strings. Serialize writes TickRate as an int,
 * then each list as a uint count followed by its items, and Deserialize reads the same fields in
 * the same order. Items carry no length of their own, so each nested Serialize and Deserialize
 * must consume exactly what the other writes or every later field is misread.
 */
using System;
using System.Collections.Generic;

namespace Daltavio.VRWeb.NetworkMessages
{
    public class UpdateRuntimeMessage : BinaryData
    {
        public int TickRate;
        public List<UserVrUpdateMessage> VrUsers = new List<UserVrUpdateMessage>();
        public List<UserNonVrUpdateMessage> NonVrUsers = new List<UserNonVrUpdateMessage>();
        public List<Tuple<string, ObjectTransform>> AllObjects = new List<Tuple<string, ObjectTransform>>();
        public Queue<string> EventStack = new Queue<string>();

        /// <summary>
        /// Example: one VR user, no non-VR users, one object and no events give TickRate, 1, the
        /// user's bytes, 0, 1, the object GUID, its transform bytes, 0.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> serializedBytes = new List<byte>();
            BinaryData.AppendBytes(serializedBytes, TickRate);
            // Serialize VR users
            BinaryData.AppendBytes(serializedBytes, (uint)VrUsers.Count);
            foreach (var user in VrUsers)
            {
                serializedBytes.AddRange(user.Serialize());
            }
            BinaryData.AppendBytes(serializedBytes, (uint)NonVrUsers.Count);
            // Serialize Non-VR users
            foreach (var user in NonVrUsers)
            {
                serializedBytes.AddRange(user.Serialize());
            }
            // Serialize all objects
            BinaryData.AppendBytes(serializedBytes, (uint)AllObjects.Count);
            // Each object is written as its GUID string followed directly by its transform, with
            // no separator between pairs.
            foreach (var item in AllObjects)
            {
                BinaryData.AppendBytes(serializedBytes, item.Item1); // Object GUID
                serializedBytes.AddRange(item.Item2.Serialize()); // Object transform
            }

            // Serialize event stack
            BinaryData.AppendBytes(serializedBytes, (uint)EventStack.Count);
            // A Queue enumerates from front to back and Deserialize enqueues in read order, so the
            // event order survives the round trip.
            foreach (var eventId in EventStack)
            {
                BinaryData.AppendBytes(serializedBytes, eventId);
            }

            return serializedBytes.ToArray();
        }

        public override void Deserialize(byte[] data, ref int offset)
        {
            TickRate = BinaryData.ReadBytes<int>(data, ref offset);
            uint count = BinaryData.ReadBytes<uint>(data, ref offset);
            // Every list is cleared before it is filled, so deserializing into a reused instance
            // replaces its contents instead of appending to them.
            VrUsers.Clear();
            for (int i = 0; i < count; i++)
            {
                UserVrUpdateMessage user = new UserVrUpdateMessage();
                user.Deserialize(data, ref offset);
                VrUsers.Add(user);
            }
            uint nonVrCount = BinaryData.ReadBytes<uint>(data, ref offset);
            NonVrUsers.Clear();
            for (int i = 0; i < nonVrCount; i++)
            {
                UserNonVrUpdateMessage user = new UserNonVrUpdateMessage();
                user.Deserialize(data, ref offset);
                NonVrUsers.Add(user);
            }
            uint objCount = BinaryData.ReadBytes<uint>(data, ref offset);
            AllObjects.Clear();
            for (int i = 0; i < objCount; i++)
            {
                string objGuid = BinaryData.ReadString(data, ref offset);
                ObjectTransform transform = new ObjectTransform();
                transform.Deserialize(data, ref offset);
                AllObjects.Add(new Tuple<string, ObjectTransform>(objGuid, transform));
            }
            uint eventCount = BinaryData.ReadBytes<uint>(data, ref offset);
            EventStack.Clear();
            for (int i = 0; i < eventCount; i++)
            {
                string eventId = BinaryData.ReadString(data, ref offset);
                EventStack.Enqueue(eventId);
            }
        }
    }
}
