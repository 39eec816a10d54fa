// Stand-in for the Unity player's scene of Hopper: the objects the player's scene holds, created as the engine
// would load them (serialized references set before the objects wake).
using System.Reflection;
using Daltavio.VRWeb.MultiUser;
using Scripts.Serialization;
using UnityEngine;
using VRWeb;
using WorldBuilder.Core;
using WorldBuilder.Signals;
using WorldBuilder.Core.Components;

namespace Player
{
    public static class PlayerScene
    {
        /// <summary>The rig's body, on the player layer that trigger zones test for, and the index finger of its right hand.</summary>
        public static Collider Body { get; private set; }
        public static Collider Finger { get; private set; }

        public static HopperReference Create()
        {
            new GameObject("SignalsManager").AddComponent<SignalsManager>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            new GameObject("Sun").AddComponent<SunComponent>();
            new GameObject("StartPoint").AddComponent<StartPointComponent>();
            new GameObject("AmbientAudio").AddComponent<AmbientAudioComponent>();

            var rig = new GameObject("Rig").transform;
            var head = CreateChild(rig, "Head", new Vector3(0f, 1.7f, 0f));
            var leftHand = CreateChild(rig, "LeftHand", new Vector3(-0.3f, 1.2f, 0.3f));
            var rightHand = CreateChild(rig, "RightHand", new Vector3(0.3f, 1.2f, 0.3f));
            Body = CreateChild(rig, "Body", new Vector3(0f, 0.9f, 0f)).gameObject.AddComponent<CapsuleCollider>();
            Body.gameObject.layer = DataComponentBase.PLAYER_LAYER;
            Finger = CreateChild(rightHand, "Finger", Vector3.zero).gameObject.AddComponent<SphereCollider>();
            Finger.gameObject.layer = DataComponentBase.HAND_LAYER;

            // Hopper is built inactive and activated only after its four serialized fields are
            // set, as the engine loads a scene, so anything run on activation already finds the
            // rig, head and hands; the reference provider below follows the same order.
            var hopperObject = new GameObject("Hopper");
            hopperObject.SetActive(false);
            var hopper = hopperObject.AddComponent<HopperReference>();
            SetSerializedField(hopper, "m_RigOrigin", rig);
            SetSerializedField(hopper, "m_Head", head);
            SetSerializedField(hopper, "m_LeftHand", leftHand);
            SetSerializedField(hopper, "m_RightHand", rightHand);
            hopperObject.SetActive(true);

            var providerObject = new GameObject("ReferenceProvider");
            providerObject.SetActive(false);
            SetSerializedField(providerObject.AddComponent<DeserializationReferenceProvider>(), "m_HopperReferenceGO", hopperObject);
            providerObject.SetActive(true);
            return hopper;
        }

        /// <summary>MockUsers as the scene would hold them, set to the given entrance server (their own default when host is null).</summary>
        public static void AddMockUsers(int count, string host, int port)
        {
            for (int i = 1; i <= count; i++)
            {
                var mockUserObject = new GameObject($"MockUser {i}");
                mockUserObject.SetActive(false);
                var mockUser = mockUserObject.AddComponent<MockUser>();
                if (host != null)
                {
                    SetSerializedField(mockUser, "m_EntranceServerIp", host);
                    SetSerializedField(mockUser, "m_EntranceServerPort", port);
                }
                mockUserObject.SetActive(true);
            }
        }

        private static Transform CreateChild(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        private static void SetSerializedField(object component, string name, object value)
        {
            // A misspelled field name, or a private field declared in a base class of the
            // component's type, makes GetField return null and this call throw a
            // NullReferenceException.
            component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }
}
