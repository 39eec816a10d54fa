/*
 * Builds a Rig from four inspector transforms on Awake and serves it to World Builder.
 * ChangeLocation reads a .vrml XML file for the world's location path and an optional HMUS host
 * and port, drops any earlier multi-user connection, joins the new server if one is given, empties
 * a cache folder and starts a LoadLocationFromZipProcess. While a connection exists, Update sends
 * the rig's pose every frame. Popups go to the log, and their buttons wait until PressPopupButton
 * runs one.
 */
using System;
using System.IO;
using System.Xml;
using Daltavio.VRWeb.MultiUser;
using Scripts.Processes;
using UnityEngine;
using WorldBuilder.Hopper;

namespace VRWeb
{
    /// <summary>
    /// Hopper's side of a World Builder world: opens world links (.vrml), shows popups and gives the rig.
    /// </summary>
    public class HopperReference : MonoBehaviour, IHopperReference
    {
        /// <summary>
        /// These must be set in the inspector; Rig and Update read them directly.
        /// </summary>
        [SerializeField] private Transform m_RigOrigin;
        [SerializeField] private Transform m_Head;
        [SerializeField] private Transform m_LeftHand;
        [SerializeField] private Transform m_RightHand;

        private Rig m_Rig;
        private LoadLocationFromZipProcess m_LoadProcess;
        private NetworkManager m_NetworkManager;
        /// <summary>
        /// Buttons of the latest popup; a new popup replaces them and pressing one clears them.
        /// </summary>
        private (string label, Action action)[] m_PopupButtons;

        public IRig Rig => m_Rig;
        public LoadLocationFromZipProcess LoadProcess => m_LoadProcess;
        public string MultiUserHost { get; private set; }
        public int MultiUserPort { get; private set; }

        private void Awake()
        {
            m_Rig = new Rig(m_RigOrigin, m_Head, m_LeftHand, m_RightHand);
        }

        /// <summary>
        /// If the file cannot be read as XML the error is logged and nothing else changes, the
        /// earlier connection included; other exception types propagate.
        /// </summary>
        public void ChangeLocation(string vrmlFilePath)
        {
            var vrml = new XmlDocument();
            try
            {
                vrml.Load(vrmlFilePath);
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Debug.LogError($"Cannot open world {vrmlFilePath}: {e.Message}");
                return;
            }
            // Matches a locationPath element inside any protocol element whose name attribute is
            // WORLD_BUILDER_PROTOCOL, anywhere in the document; if absent, the path is null.
            string locationPath = vrml.SelectSingleNode("//protocol[@name='WORLD_BUILDER_PROTOCOL']/locationPath")?.InnerText;
            var multiUser = vrml.SelectSingleNode("//protocol[@name='HMUS']");
            MultiUserHost = multiUser?.SelectSingleNode("host")?.InnerText;
            // A missing or non-numeric port gives 0; example: "8080" gives 8080.
            MultiUserPort = int.TryParse(multiUser?.SelectSingleNode("port")?.InnerText, out var port) ? port : 0;
            // Destroy takes effect at the end of the frame, so the field is cleared at once to
            // stop Update using the old manager.
            if (m_NetworkManager != null)
                Destroy(m_NetworkManager.gameObject);
            m_NetworkManager = null;
            // Joins whenever an HMUS element exists, even with no host in it.
            if (multiUser != null)
                JoinMultiUserServer();

            // Example: a path ending in "My%20World.wbz" gives the name "My World"; with no path
            // the name is "world".
            string name = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(locationPath ?? "world"));
            string cachePath = Path.Combine(Application.temporaryCachePath, "Locations");
            string extractionPath = Path.Combine(cachePath, name);
            // Wipes an earlier extraction of the same name; worlds whose files share a name share
            // this folder.
            if (Directory.Exists(extractionPath))
                Directory.Delete(extractionPath, true);
            Directory.CreateDirectory(extractionPath);

            Debug.Log($"Opening world {name} from {locationPath}");
            // The zip path is the cache folder plus the name and ".wbz", beside the extraction
            // folder.
            m_LoadProcess = new LoadLocationFromZipProcess(null, locationPath, Path.Combine(cachePath, name + ".wbz"), extractionPath);
            m_LoadProcess.onFinished += status => Debug.Log($"World {name} loaded: {status}");
            m_LoadProcess.Start();
        }

        /// <summary>Joins the world's multi-user server (HMUS) and shows the other users.</summary>
        private void JoinMultiUserServer()
        {
            // A new random id on every join, so each world change joins as a new user.
            string userId = Guid.NewGuid().ToString();
            var multiUserObject = new GameObject("MultiUser");
            // Keeps its zero local position, so it sits at the rig origin and moves with it.
            multiUserObject.transform.SetParent(m_RigOrigin, false);
            m_NetworkManager = multiUserObject.AddComponent<NetworkManager>();
            multiUserObject.AddComponent<RemoteUsers>().Show(m_NetworkManager, userId);
            Debug.Log($"Joining multi-user server {MultiUserHost}:{MultiUserPort} as {userId}");
            m_NetworkManager.ConnectToEntranceServer(userId, MultiUserHost, MultiUserPort, "", "");
        }

        /// <summary>While connected, sends the rig's pose (the manager throttles it); the feet stay at the rig's origin.</summary>
        private void Update()
        {
            if (m_NetworkManager == null || !m_NetworkManager.IsConnected)
                return;
            // A new state is built each frame from the transforms' current world poses.
            m_NetworkManager.SendUserDataVr(new NetworkManager.AvatarStateVr
            {
                Position = m_RigOrigin.position, Rotation = m_RigOrigin.rotation,
                HeadPosition = m_Head.position, HeadRotation = m_Head.rotation,
                LeftHandPosition = m_LeftHand.position, LeftHandRotation = m_LeftHand.rotation,
                RightHandPosition = m_RightHand.position, RightHandRotation = m_RightHand.rotation,
                LeftFootPosition = m_RigOrigin.position, LeftFootRotation = m_RigOrigin.rotation,
                RightFootPosition = m_RigOrigin.position, RightFootRotation = m_RigOrigin.rotation
            });
        }

        public void ShowInfoPopup(string title, string message, params (string label, Action action)[] buttons)
        {
            ShowPopup("Info", title, message, buttons);
        }

        public void ShowWarningPopup(string title, string message, params (string label, Action action)[] buttons)
        {
            ShowPopup("Warning", title, message, buttons);
        }

        public void ShowErrorPopup(string title, string message, params (string label, Action action)[] buttons)
        {
            ShowPopup("Error", title, message, buttons);
        }

        /// <summary>The user picks a button of the open popup (numbered from 1), which runs its action and closes it.</summary>
        public bool PressPopupButton(int number)
        {
            // Numbers start at 1; with no open popup or a number out of range, nothing happens and
            // false is returned.
            if (m_PopupButtons == null || number < 1 || number > m_PopupButtons.Length)
                return false;
            var action = m_PopupButtons[number - 1].action;
            // Cleared before the action runs, so a popup the action opens keeps its own buttons.
            m_PopupButtons = null;
            action?.Invoke();
            return true;
        }

        private void ShowPopup(string kind, string title, string message, (string label, Action action)[] buttons)
        {
            // With no buttons the list is empty, so no number can be pressed.
            m_PopupButtons = buttons;
            string choices = "";
            // Example: OK and Cancel give " [1] OK [2] Cancel".
            for (int i = 0; i < buttons.Length; i++)
                choices += $" [{i + 1}] {buttons[i].label}";
            Debug.Log($"{kind} popup: {title}: {message}{choices}");
        }
    }

    /// <summary>
    /// The user's rig: its origin in the world, the head and the two hands.
    /// </summary>
    public class Rig : IRig
    {
        /// <summary>
        /// Holds the transforms themselves, so every getter reads the current pose.
        /// </summary>
        private readonly Transform m_Origin;
        private readonly Transform m_Head;
        private readonly Transform m_LeftHand;
        private readonly Transform m_RightHand;

        public Rig(Transform origin, Transform head, Transform leftHand, Transform rightHand)
        {
            m_Origin = origin;
            m_Head = head;
            m_LeftHand = leftHand;
            m_RightHand = rightHand;
        }

        public Vector3 GetPosition() => m_Origin.position;
        public Vector3 GetForward() => m_Origin.forward;

        public void SetAvatarPosition(Vector3 position, Vector3 forward)
        {
            m_Origin.position = position;
            // A zero forward only moves the origin and keeps its rotation.
            if (forward != Vector3.zero)
                m_Origin.rotation = Quaternion.LookRotation(forward);
        }

        public Vector3 GetHeadPosition() => m_Head.position;
        /// <summary>
        /// Euler angles in degrees, each from 0 up to 360.
        /// </summary>
        public Vector3 GetHeadRotation() => m_Head.eulerAngles;
        public Vector3 GetGazeDirection() => m_Head.forward;

        public Vector3 GetLeftHandPosition() => m_LeftHand.position;
        public Vector3 GetLeftHandRotation() => m_LeftHand.eulerAngles;
        public Vector3 GetLeftHandDirection() => m_LeftHand.forward;

        public Vector3 GetRightHandPosition() => m_RightHand.position;
        public Vector3 GetRightHandRotation() => m_RightHand.eulerAngles;
        public Vector3 GetRightHandDirection() => m_RightHand.forward;
    }
}
