/*
 * Gives a game object a mesh, colliders and physics according to its VisualObjectTypes value, and
 * can fly a released grabbable object back to a saved pose. The JSON form holds the asset and
 * material GUIDs, the type as a string, gravity and fly-back settings, and two signal connectors.
 * OnSerializingMethod writes the type string, and AfterDeserialization parses it, adds components,
 * applies the material and wires the signals. XR grab and release events update the grab signal
 * and cancel or start FlyBackCoroutine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using WorldBuilder.Signals;
using Object = UnityEngine.Object;

namespace WorldBuilder.Core.Components
{
    public class VisualObjectData : DataComponentBase
    {
        #region Public Properties
        [JsonIgnore] public SignalConnector OnGrabSignalConnector => m_OnGrabSignalConnector;
        [JsonIgnore] public SignalConnector HasGravitySignalConnector => m_HasGravitySignalConnector;
        [JsonIgnore] public string AssetGuid => m_AssetGuid;
        [JsonIgnore] public VisualObjectTypes ObjectType => m_ObjectType;
        public MeshRenderer Renderer => m_Renderer;
        [JsonIgnore] public List<int[]> ExposedChildrenIndexPaths => m_ExposedChildrenIndexPaths;
        [JsonIgnore] public bool FlyBack => m_FlyBack;
        [JsonIgnore] public float FlyBackDelay => m_FlyBackDelay;
        [JsonIgnore] public float FlyBackTime => m_FlyBackTime;
        [JsonIgnore] public bool HasGravity => m_HasGravity;
        [JsonIgnore] public string MaterialAssetGuid => m_MaterialGuid;
        #endregion

        #region Private Fields

        [JsonProperty("AssetGuid")]
        private string m_AssetGuid = "";
        [JsonProperty("MaterialGuid")]
        private string m_MaterialGuid = "";
        /// <summary>
        /// String form of m_ObjectType and the only form that is saved: OnSerializingMethod writes
        /// it and AfterDeserialization parses it. A name that is not a VisualObjectTypes member
        /// makes Enum.Parse throw.
        /// </summary>
        [JsonProperty("VisualObjectType")]
        private string m_VisualObjectType = "";
        [JsonProperty("ExposedChildrenIndexPaths")]
        private List<int[]> m_ExposedChildrenIndexPaths;
        [JsonProperty("HasGravity")]
        private bool m_HasGravity = true;
        [JsonProperty("FlyBack")]
        private bool m_FlyBack;
        [JsonProperty("FlyBackDelay")]
        private float m_FlyBackDelay;
        /// <summary>
        /// Saved under the key TimeToFlyBack; changing any of these JsonProperty keys stops
        /// existing saved data from reading into the field.
        /// </summary>
        [JsonProperty("TimeToFlyBack")]
        private float m_FlyBackTime;
        /// <summary>
        /// Carries the grabbed object's identifier data while the object is held, and null after
        /// release.
        /// </summary>
        [JsonProperty("OnGrabSignalConnector")]
        private SignalConnector m_OnGrabSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Object);
        [JsonProperty("HasGravitySignalConnector")]
        private SignalConnector m_HasGravitySignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonIgnore] private VisualObjectTypes m_ObjectType;
        [JsonIgnore] private MeshFilter m_Filter;
        [JsonIgnore] private MeshRenderer m_Renderer;
        [JsonIgnore] private Collider m_Collider;
        [JsonIgnore] private Rigidbody m_Rigidbody;
        /// <summary>
        /// The fly-back target pose; it is zero until SetFlyBackTransform or
        /// SetOriginalPositionAfterDeserialization fills it.
        /// </summary>
        [JsonIgnore] private Vector3 m_OriginalPosition = Vector3.zero;
        [JsonIgnore] private Vector3 m_OriginalRotation = Vector3.zero;
        [JsonIgnore] private Vector3 m_OriginalScale = Vector3.zero;
        [JsonIgnore] private Coroutine m_FlyBackCoroutine;
        [JsonIgnore] private bool m_TransformSaved = false;
        #endregion
        #region Unity Lifecycle Methods
        /// <summary>
        /// Sees m_ObjectType as it is at that moment; AfterDeserialization repeats these checks
        /// with the parsed saved type. Ghost objects get no MeshCollider, and only Grabbable ones
        /// get a Rigidbody.
        /// </summary>
        private void Awake()
        {
            m_Filter = AddOrGetComponent<MeshFilter>();
            m_Renderer = AddOrGetComponent<MeshRenderer>();
            if (m_ObjectType != VisualObjectTypes.Ghost)
                m_Collider = AddOrGetComponent<MeshCollider>();
            if (m_ObjectType == VisualObjectTypes.Grabbable)
                m_Rigidbody = AddOrGetComponent<Rigidbody>();
        }
        #endregion

        #region Serialization Methods
        /// <summary>
        /// Newtonsoft.Json calls this before writing, copying the enum's name into the saved
        /// string.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_VisualObjectType = m_ObjectType.ToString();
        }
        /// <summary>
        /// The asset GUID is always listed, even when empty, and the material GUID only when set,
        /// so with no material the result has one entry.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            List<string> assetReferences = new List<string>();
            assetReferences.Add(m_AssetGuid);
            if (!string.IsNullOrEmpty(m_MaterialGuid))
                assetReferences.Add(m_MaterialGuid);
            return assetReferences;
        }
        public override void AfterDeserialization()
        {
            m_Filter = AddOrGetComponent<MeshFilter>();
            m_Renderer = AddOrGetComponent<MeshRenderer>();
            m_ObjectType = Enum.Parse<VisualObjectTypes>(m_VisualObjectType);
            if (m_ObjectType != VisualObjectTypes.Ghost)
                m_Collider = AddOrGetComponent<MeshCollider>();
            if (m_ObjectType == VisualObjectTypes.Grabbable)
                m_Rigidbody = AddOrGetComponent<Rigidbody>();
            // Guid.Parse throws on a malformed stored value; ChangeMaterial then stores the GUID
            // again in Guid.ToString's hyphenated form.
            if (!string.IsNullOrEmpty(m_MaterialGuid))
                ChangeMaterial(Guid.Parse(m_MaterialGuid));
            // With LoadShallowAssets set, interaction components are configured per type;
            // otherwise any Rigidbody is destroyed, including one just added above for a
            // Grabbable.
            if (LoadShallowAssets)
                HandleHopperAssets();
            else
                HandleWorldBuilderAssets();

            m_OnGrabSignalConnector.Setup();
            // Waits for a TransformData and then overwrites the fly-back pose with it.
            StartCoroutine(SetOriginalPositionAfterDeserialization());
            m_HasGravitySignalConnector.Setup();
            // Removing before adding keeps a repeated AfterDeserialization from subscribing the
            // handler twice.
            m_HasGravitySignalConnector.IncomingBoolActions -= SetGravityFromSignal;
            m_HasGravitySignalConnector.IncomingBoolActions += SetGravityFromSignal;
        }
        #endregion

        #region Recreation and Initialization
        public void SetGuid(Guid guid)
        {
            m_AssetGuid = guid.ToString();
        }
        
        /// <summary>
        /// Stores world position, Euler angles and local scale; fly-back itself restores only
        /// position and rotation.
        /// </summary>
        public void SetFlyBackTransform(Transform flyBackTransform)
        {
            m_OriginalPosition = flyBackTransform.position;
            m_OriginalRotation = flyBackTransform.eulerAngles;
            m_OriginalScale = flyBackTransform.localScale;
        }
        /// <summary>
        /// Requires an ObjectIdentifierData on the same object and a non-null list; each path is
        /// copied into a List for it.
        /// </summary>
        public void SetExposedChildrenIndexPaths(List<int[]> indexPaths)
        {
            m_ExposedChildrenIndexPaths = indexPaths;
            var identifier = GetComponent<ObjectIdentifierData>();
            foreach (var path in indexPaths)
                identifier.AddExposedChildPath(path.ToList());
        }
        public void SetFlyBack(bool flyback)
        {
            m_FlyBack = flyback;
        }
        public void SetGravity(bool value)
        {
            m_HasGravity = value;
        }
        public void StopFlyBackCoroutine()
        {
            if (m_FlyBackCoroutine != null)
            {
                StopCoroutine(m_FlyBackCoroutine);
                m_FlyBackCoroutine = null;
            }
        }
        #endregion

        #region VisualObjectMethod
        public void ChangeObjectType(VisualObjectTypes objectType)
        {
            m_ObjectType = objectType;
        }
        public void ToggleFlyBack(bool toggle)
        {
            m_FlyBack = toggle;
        }
        public void ChangeFlyBackDelay(float delay)
        {
            m_FlyBackDelay = delay;
        }
        public void ChangeFlyBackTime(float time)
        {
            m_FlyBackTime = time;
        }
        /// <summary>
        /// Guid.Empty clears the stored GUID and returns true without touching any renderer. Any
        /// other GUID is stored first and then resolved to a Material. If no Material is found, the
        /// method returns false but the GUID stays stored, so GetAssetReferences still lists it.
        /// </summary>
        public bool ChangeMaterial(Guid materialGuid)
        {
            var hasChangedMaterial = false;
            if (materialGuid == Guid.Empty)
            {
                m_MaterialGuid = "";
                hasChangedMaterial = true;
                return hasChangedMaterial;
            }
            m_MaterialGuid = materialGuid.ToString();
            var material = GetObjectFromAssetGuid<Material>(m_MaterialGuid);
            hasChangedMaterial = material != null;
            if (hasChangedMaterial)
                ApplyMaterialRecursively(material, gameObject);
            return hasChangedMaterial;
        }
        /// <summary>
        /// The old value is ignored; the saved flag and, when a Rigidbody is cached, its useGravity
        /// both follow the new value.
        /// </summary>
        private void SetGravityFromSignal(bool oldValue, bool newValue)
        {
            SetGravity(newValue);
            if (m_Rigidbody != null)
                m_Rigidbody.useGravity = newValue;
        }
        #endregion

        #region VisualObjectTypeHandling
        /// <summary>
        /// Removes only a Rigidbody on this object; Object.Destroy takes effect at the end of the
        /// frame.
        /// </summary>
        private void HandleWorldBuilderAssets()
        {
            if (TryGetComponent<Rigidbody>(out var rb))
                Object.Destroy(rb);
        }
        /// <summary>
        /// Ghost objects lose their Rigidbody and every collider on themselves and their children.
        /// Grabbable objects get an interpolated Rigidbody with continuous collision checks and an
        /// XR grab interactable, and SolidAndTeleport objects become a teleportation area. Other
        /// types are left unchanged.
        /// </summary>
        private void HandleHopperAssets()
        {
            if (m_ObjectType == VisualObjectTypes.Ghost)
            {
                if (TryGetComponent<Rigidbody>(out var rb))
                    Object.Destroy(rb);
                var colliders = GetComponentsInChildren<Collider>();
                foreach (var col in colliders)
                    Object.Destroy(col);
            }
            else
            {
                if (m_ObjectType == VisualObjectTypes.Grabbable)
                {
                    m_Rigidbody = AddOrGetComponent<Rigidbody>();
                    m_Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                    m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    m_Rigidbody.useGravity = m_HasGravity;
                    
                    var meshColliders = GetComponentsInChildren<MeshCollider>();    
                    foreach (var collider in meshColliders)
                    {
                        // Unity only accepts convex MeshColliders on a non-kinematic Rigidbody;
                        // colliders without a mesh are left as they are.
                        if (collider.sharedMesh != null)
                            collider.convex = true;
                    }
                    
                    var grabInteractable = AddOrGetComponent<XRGrabInteractable>();
                    // Only this object and its direct children are moved to the interactable
                    // layer; deeper descendants keep their layers.
                    gameObject.layer = INTERACTABLE_LAYER;
                    // A mask with only that layer's bit set; if the constant were 6, the mask
                    // would be 64.
                    grabInteractable.interactionLayers = 1 << INTERACTABLE_LAYER;
                    grabInteractable.useDynamicAttach = true;
                    grabInteractable.matchAttachPosition = true;
                    grabInteractable.matchAttachRotation = true;
                    grabInteractable.snapToColliderVolume = true;
                    grabInteractable.reinitializeDynamicAttachEverySingleGrab = true;
                    var childCount = transform.childCount;
                    for (var i = 0; i < childCount; i++)
                        transform.GetChild(i).gameObject.layer = INTERACTABLE_LAYER;
                    grabInteractable.selectEntered.AddListener(evt => OnSelectEntered());
                    grabInteractable.selectExited.AddListener(evt => OnSelectExited());
                }
                else if (m_ObjectType == VisualObjectTypes.SolidAndTeleport)
                {
                    var teleportationArea = AddOrGetComponent<TeleportationArea>();
                    // Uses the first TeleportationProvider found in the scene, or null if there is
                    // none.
                    teleportationArea.teleportationProvider = FindFirstObjectByType<TeleportationProvider>();
                    teleportationArea.interactionLayers = 1 << TELEPORT_LAYER;
                    teleportationArea.matchDirectionalInput = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// A new grab cancels any pending or running fly-back, then publishes this object's
        /// identifier data, looked up through ObjectManager by GUID, on the grab connector.
        /// </summary>
        public void OnSelectEntered()
        {
            
            HandleFlyBackOnSelectEntered();
            var objectIdentifierData = gameObject.GetComponent<ObjectIdentifierData>();
            if (objectIdentifierData != null)
                m_OnGrabSignalConnector.SetObject(ObjectManager.Instance.GetObjectIdentifierData(objectIdentifierData.Guid));
        }
        /// <summary>
        /// Release starts fly-back when enabled, clears the grab signal and hands the Rigidbody
        /// back to physics with the saved gravity setting.
        /// </summary>
        public void OnSelectExited()
        {
            HandleFlyBackOnSelectExited();
            var objectIdentifierData = gameObject.GetComponent<ObjectIdentifierData>();
            if (objectIdentifierData != null)
                m_OnGrabSignalConnector.SetObject(null);

            if (m_Rigidbody != null)
            {
                m_Rigidbody.isKinematic = false;
                m_Rigidbody.useGravity = m_HasGravity;
            }

        }
        #region Helper Methods
        /// <summary>
        /// Replaces every material slot of each Renderer from the root down; for example, a
        /// renderer with three slots gets the material three times. It stops at any object with
        /// TriggerZoneData, even the root. Below the root it also stops at inactive objects and at
        /// objects with their own ObjectIdentifierData, leaving their subtrees untouched.
        /// </summary>
        private void ApplyMaterialRecursively(Material material, GameObject go, bool isRoot = true)
        {
            // Skip objects that are not active in the hierarchy
            if (!isRoot && !go.activeInHierarchy)
                return;

            var trigger = go.GetComponent<TriggerZoneData>();
            if (trigger != null)
                return;
            var identifier = go.GetComponent<ObjectIdentifierData>();
            if (!isRoot && identifier != null)
                return;
            var renderer = go.GetComponent<Renderer>();
            if (renderer != null)
            {
                var materials = renderer.materials;
                for (var i = 0; i < renderer.materials.Length; i++)
                    materials[i] = material;
                // Renderer.materials returns a copy of the array, so the edited array must be
                // assigned back.
                renderer.materials = materials;
            }
            foreach (Transform child in go.transform)
                ApplyMaterialRecursively(material, child.gameObject, false);
        }
        private void SetLayerWithChildren(Transform root, int layer)
        {
            root.gameObject.layer = layer;
            foreach (Transform child in root)
                SetLayerWithChildren(child, layer);
        }
        #endregion
        #region FlyBack
        private void HandleFlyBackOnSelectEntered()
        {
            // Cancels a pending or running fly-back so it does not move the object while it is
            // held.
            if (m_FlyBackCoroutine == null) return;
            StopCoroutine(m_FlyBackCoroutine);
            m_FlyBackCoroutine = null;
        }
        private void HandleFlyBackOnSelectExited()
        {
            if (!m_FlyBack) return;
            m_FlyBackCoroutine = StartCoroutine(FlyBackCoroutine());
        }
        /// <summary>
        /// Only enabled colliders are collected, so colliders already disabled before fly-back stay
        /// disabled after it.
        /// </summary>
        private HashSet<Collider> GetAllActiveEnabledCollidersInChildren()
        {
            var activeChildrenColliders = new HashSet<Collider>();
            var colliders = gameObject.GetComponentsInChildren<Collider>();

            foreach (var collider in colliders)
                if (collider.enabled)
                    activeChildrenColliders.Add(collider);
            return activeChildrenColliders;
        }
        /// <summary>
        /// Waits m_FlyBackDelay seconds, then turns colliders off and makes the Rigidbody kinematic
        /// while it moves and turns the object back over m_FlyBackTime seconds. Afterwards it
        /// restores the colliders, zeroes velocities and restores the Rigidbody's earlier flags. It
        /// relies on m_Rigidbody, which is only added for Grabbable objects.
        /// </summary>
        private System.Collections.IEnumerator FlyBackCoroutine()
        {
            if (!m_FlyBack)
            {
                m_FlyBackCoroutine = null;
                yield break;
            }

            var flyBackTimer = 0.0f;
            while (flyBackTimer < m_FlyBackDelay)
            {
                flyBackTimer += Time.deltaTime;
                yield return null;
            }

            // Checked again because fly-back may have been switched off during the delay.
            if (!m_FlyBack)
            {
                m_FlyBackCoroutine = null;
                yield break;
            }

            var colliders = GetAllActiveEnabledCollidersInChildren();
            if (colliders != null && colliders.Count > 0)
                foreach (var col in colliders) col.enabled = false;

            bool isKinematicStateBeforeFlyBack = m_Rigidbody.isKinematic;
            bool detectCollisionStateBeforeFlyBack = m_Rigidbody.detectCollisions;
            m_Rigidbody.isKinematic = true;
            m_Rigidbody.detectCollisions = false;
            flyBackTimer = 0;
            // Offset and angle difference are taken once, so each frame removes the same fraction
            // of them.
            var flyDirection = transform.position - m_OriginalPosition;
            // For example, an original y of 350 and a current y of 10 give 20, so the object turns
            // back 20 degrees instead of 340.
            var rotateDirection = new Vector3(Mathf.DeltaAngle(m_OriginalRotation.x, transform.eulerAngles.x),
                Mathf.DeltaAngle(m_OriginalRotation.y, transform.eulerAngles.y), Mathf.DeltaAngle(m_OriginalRotation.z, transform.eulerAngles.z)); // the short way round
            // With a zero or negative FlyBackTime this loop is skipped, and the loop below snaps
            // the object into place.
            while (flyBackTimer < m_FlyBackTime)
            {
                flyBackTimer += Time.deltaTime;
                if (transform.position == m_OriginalPosition && transform.eulerAngles == m_OriginalRotation)
                    break;
                if (flyBackTimer >= m_FlyBackTime)
                {
                    transform.position = m_OriginalPosition;
                    transform.eulerAngles = m_OriginalRotation;
                }
                else
                {
                    // Each frame covers deltaTime / FlyBackTime of the whole offset. With
                    // FlyBackTime 0.5, steady 0.1 s frames and an offset of (1,0,0), x becomes
                    // 0.8, 0.6, 0.4 and 0.2, and the fifth frame ends at the target.
                    var fractionOfFlyback = Time.deltaTime / m_FlyBackTime;
                    var movementDirection = flyDirection * fractionOfFlyback;
                    var rotationStep = rotateDirection * fractionOfFlyback;
                    transform.position -= movementDirection;
                    transform.eulerAngles -= rotationStep;
                }
                yield return null;
            }

            while (transform.position != m_OriginalPosition || transform.eulerAngles != m_OriginalRotation)
            {
                transform.position = m_OriginalPosition;
                transform.eulerAngles = m_OriginalRotation;
                yield return null;
            }

            // Only the colliders this run disabled are re-enabled; velocities are zeroed so the
            // object does not keep moving once its kinematic state is restored.
            if (colliders != null && colliders.Count > 0)
                foreach (var col in colliders) col.enabled = true;
            m_Rigidbody.angularVelocity = Vector3.zero;
            m_Rigidbody.linearVelocity = Vector3.zero;
            m_Rigidbody.isKinematic = isKinematicStateBeforeFlyBack;
            m_Rigidbody.detectCollisions = detectCollisionStateBeforeFlyBack;
            m_FlyBackCoroutine = null;
        }
        /// <summary>
        /// Polls each frame until a TransformData exists, then takes its world position, rotation
        /// and scale as the fly-back pose, replacing any pose set earlier.
        /// </summary>
        private System.Collections.IEnumerator SetOriginalPositionAfterDeserialization()
        {
            while (gameObject.GetComponent<TransformData>() == null)
                yield return null;
            var transformData = gameObject.GetComponent<TransformData>();
            m_OriginalPosition = transformData.WorldPosition;
            m_OriginalRotation = transformData.Rotation;
            m_OriginalScale = transformData.Scale;
        }
        #endregion
    }
}
