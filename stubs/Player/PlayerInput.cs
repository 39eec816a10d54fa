// Stand-in for the XR rig and the physics engine of the Unity player: each line the user types is one action of the
// user's hands or body, delivered to the restored components as the engine delivers it (trigger messages, XR select
// events, XR control values), a button of the open popup, the user's avatar choice, or a look at the screen.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Daltavio.VRWeb.MultiUser;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using VRWeb;
using WorldBuilder.Core.Components;

namespace Player
{
    public static class PlayerInput
    {
        public const string COMMANDS = "look | <popup button number> | press/release <button> | grab/drop <object> | set <slider or knob> <value>"
            + " | enter/leave <zone> <object or player> | avatar <link> <model>";

        /// <summary>Runs one typed line; object names with spaces are written in double quotes.</summary>
        public static void Handle(HopperReference hopper, string line)
        {
            var words = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            string command = words.Length > 0 ? words[0] : "";
            if (words.Length == 1 && command == "look")
                PlayerScreen.Print();
            else if (words.Length == 1 && int.TryParse(command, out int number))
            {
                if (!hopper.PressPopupButton(number))
                    Debug.LogWarning($"No popup button {number}");
            }
            else if (words.Length == 2 && command == "press")
                Press(Part<ButtonPhysics>(Find(words[1]), "button"));
            else if (words.Length == 2 && command == "release")
                Release(Part<ButtonPhysics>(Find(words[1]), "button"));
            else if (words.Length == 2 && command == "grab")
                Grab(hopper, Part<XRGrabInteractable>(Find(words[1]), "grabbable object"));
            else if (words.Length == 2 && command == "drop")
                Part<XRGrabInteractable>(Find(words[1]), "grabbable object")?.StandInSelectExit();
            else if (words.Length == 3 && command == "set")
                Set(Find(words[1]), words[2]);
            else if (words.Length == 3 && (command == "enter" || command == "leave"))
            {
                var zone = Part<TriggerZoneData>(Find(words[1]), "trigger zone or snap field");
                var other = words[2] == "player" ? PlayerScene.Body : Part<Collider>(Find(words[2]), "object with a collider");
                if (zone != null && other != null)
                    SendTrigger(zone, command == "enter" ? "OnTriggerEnter" : "OnTriggerExit", other);
            }
            else if (words.Length == 3 && command == "avatar")
                ChangeAvatar(words[1], words[2]);
            else
                Debug.LogWarning($"Not a command: {line} (commands: {COMMANDS})");
        }

        /// <summary>The finger enters the button at its front and goes down to its bottom.</summary>
        private static void Press(ButtonPhysics button)
        {
            if (button == null)
                return;
            PlayerScene.Finger.transform.position = button.transform.TransformPoint(Vector3.zero);
            SendTrigger(button, "OnTriggerEnter", PlayerScene.Finger);
            PlayerScene.Finger.transform.position = button.transform.TransformPoint(Vector3.forward);
            SendTrigger(button, "OnTriggerStay", PlayerScene.Finger);
        }

        /// <summary>The finger leaves the button and goes back to the hand.</summary>
        private static void Release(ButtonPhysics button)
        {
            if (button == null)
                return;
            SendTrigger(button, "OnTriggerExit", PlayerScene.Finger);
            PlayerScene.Finger.transform.localPosition = Vector3.zero;
        }

        /// <summary>The hand selects the object and holds it at the hand until it is dropped.</summary>
        private static void Grab(HopperReference hopper, XRGrabInteractable interactable)
        {
            if (interactable == null)
                return;
            interactable.StandInSelectEnter();
            interactable.transform.position = hopper.Rig.GetRightHandPosition();
        }

        private static void Set(ObjectIdentifierData control, string text)
        {
            if (control == null)
                return;
            var slider = control.GetComponentInChildren<XRSlider>();
            var knob = control.GetComponentInChildren<XRKnob>();
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                Debug.LogWarning($"Not a value: {text}");
            else if (slider != null)
                slider.value = value;
            else if (knob != null)
                knob.value = value;
            else
                Debug.LogWarning($"{control.Name} is no slider or knob");
        }

        private static void ChangeAvatar(string link, string model)
        {
            var networkManager = Object.FindAnyObjectByType<NetworkManager>();
            if (networkManager == null)
            {
                Debug.LogWarning("This world has no multi-user server");
                return;
            }
            networkManager.SendChangeAvatarMessage(link, model);
            Debug.Log($"Avatar changed to '{model}' ({link})");
        }

        /// <summary>The location object of that name, or null with a warning.</summary>
        private static ObjectIdentifierData Find(string name)
        {
            var found = ObjectManager.Instance?.Objects.FirstOrDefault(o => o.Name == name);
            if (found == null)
                Debug.LogWarning($"No object {name}");
            return found;
        }

        /// <summary>The component of the object or its parts, or null with a warning.</summary>
        private static T Part<T>(ObjectIdentifierData found, string what) where T : Component
        {
            if (found == null)
                return null;
            var part = found.GetComponentInChildren<T>();
            if (part == null)
                Debug.LogWarning($"{found.Name} is no {what}");
            return part;
        }

        /// <summary>A trigger message of the physics engine, to each behaviour of the receiver's object that has it.</summary>
        private static void SendTrigger(Component receiver, string message, Collider other)
        {
            foreach (var behaviour in receiver.GetComponents<MonoBehaviour>())
            {
                for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(Collider) }, null);
                    if (method == null)
                        continue;
                    try
                    {
                        method.Invoke(behaviour, new object[] { other });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    break;
                }
            }
        }
    }
}
