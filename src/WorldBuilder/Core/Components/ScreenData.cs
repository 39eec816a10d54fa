/*
 * Builds a flat rectangular screen from a generated quad and a matching box collider, and ties its
 * width, height and texture mapping to a fixed 16:9 content ratio according to the screen type.
 * ChangeWidth, ChangeHeight and ChangeScreenType update the stored dimensions, then rebuild the
 * mesh and collider. After deserialization, a Grabbable screen gets a rigidbody and an XR grab
 * interactable, whose select events start and stop a fly-back coroutine that returns the object to
 * the transform read from TransformData. A SolidAndTeleport screen becomes a teleportation area
 * instead. JsonProperty fields hold the saved state, and JsonIgnore fields are runtime references
 * rebuilt on load.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;
using System.Runtime.Serialization;
using System;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;


namespace WorldBuilder.Core.Components
{
    public class ScreenData : DataComponentBase
    {
        /// <summary>
        /// Sets which dimension follows the other: FixedWidth blocks ChangeHeight and derives
        /// height from width, FixedHeight blocks ChangeWidth and derives width from height, and
        /// FixedWidthAndFixedHeight accepts both and recenters the texture instead.
        /// </summary>
        [Serializable]
        public enum ScreenTypes : byte
        {
            FixedWidth = 0,      // Change width, change height accordingly, scale canvas texture if it is a fixed width.
            FixedHeight = 1,     // Change height, change width accordingly, scale canvas texture if it is a fixed height.
            FixedWidthAndFixedHeight = 2 // Change height and width both, scale canvas texture.
        }

        /// <summary>
        /// The standard size is 1.6 by 0.9, which is the same 16:9 proportion as m_ContentRatio.
        /// </summary>
        public const float STANDARD_HEIGHT = 0.9f;
        public const float STANDARD_WIDTH = 1.6f;

        [JsonProperty("Height")] protected float m_Height = STANDARD_HEIGHT;
        [JsonProperty("Width")] protected float m_Width = STANDARD_WIDTH;
        [JsonProperty("IsDoubleSided")] protected bool m_IsDoubleSided;
        [JsonProperty("ScreenType")] protected ScreenTypes m_ScreenType;
        [JsonProperty("ScreenDataType")] protected ScreenDataTypes m_ScreenDataType;
        [JsonProperty("HasShadow")] protected bool m_HasShadow = true;
        [JsonProperty("FlyBack")] protected bool m_FlyBack = false;
        [JsonProperty("FlyBackDelay")] protected float m_FlyBackDelay = 1f;
        [JsonProperty("TimeToFlyBack")] protected float m_FlyBackTime = 1f;
        [JsonProperty("HasGravity")] protected bool m_HasGravity = true;
        /// <summary>
        /// Receives the grabbed object's identifier data on grab and null on release.
        /// </summary>
        [JsonProperty("OnGrabSignalConnector")] protected SignalConnector m_OnGrabSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Object);

        [JsonIgnore] public float Height => m_Height;
        [JsonIgnore] public float Width => m_Width;
        [JsonIgnore] public bool IsDoubleSided => m_IsDoubleSided;
        [JsonIgnore] public ScreenTypes ScreenType => m_ScreenType;
        [JsonIgnore] public ScreenDataTypes ScreenDataType => m_ScreenDataType;
        [JsonIgnore] public bool HasShadow => m_HasShadow;
        [JsonIgnore] public bool FlyBack => m_FlyBack;
        [JsonIgnore] public float FlyBackDelay => m_FlyBackDelay;
        [JsonIgnore] public float FlyBackTime => m_FlyBackTime;
        [JsonIgnore] public bool HasGravity => m_HasGravity;
        [JsonIgnore] public SignalConnector OnGrabSignalConnector => m_OnGrabSignalConnector;

        /// <summary>
        /// Divides or multiplies one dimension to derive the other, and sets the texture scaling in
        /// CenterContentInMesh.
        /// </summary>
        [JsonIgnore] protected float m_ContentRatio = 16f / 9f; // Note: 16:9 ratio is static.
        [JsonIgnore] protected MeshFilter m_MeshFilter;
        [JsonIgnore] protected MeshRenderer m_MeshRenderer;
        [JsonIgnore] protected Rigidbody m_Rigidbody;
        /// <summary>
        /// Holds the running fly-back so that a new grab can stop it; it is null when no fly-back
        /// is running.
        /// </summary>
        [JsonIgnore] private Coroutine m_FlyBackCoroutine = null;
        /// <summary>
        /// These stay at zero until SetOriginalPositionAfterDeserialization copies them from
        /// TransformData, so fly-back targets the origin before then.
        /// </summary>
        [JsonIgnore] private Vector3 m_OriginalPosition = Vector3.zero;
        [JsonIgnore] private Vector3 m_OriginalRotation = Vector3.zero;
        [JsonIgnore] private Vector3 m_OriginalScale = Vector3.zero;

        /// <summary>
        /// Creates the renderer, material, mesh and collider from the field values present at
        /// Awake; AfterDeserialization repeats the same steps with the loaded values.
        /// </summary>
        protected virtual void Awake()
        {
            // Mesh Filter is required if we are generating the mesh visuals
            m_MeshFilter = AddOrGetComponent<MeshFilter>();

            // Mesh Renderer is required to display the mesh visuals
            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();

            // Deafult Mesh Visual to display content
            int cull = Shader.PropertyToID("_Cull");
            m_MeshRenderer.material = MaterialHelper.CreateURPSimpleLitMaterial();
            // In Unity's CullMode enum, 0 is Off, so both faces of the single-sided quad are
            // drawn.
            m_MeshRenderer.material.SetFloat(cull, 0);

            // This depends on m_ScreenDataType as it is at Awake; HandleHopperAssets sets up the
            // rigidbody again, and more fully, after load.
            if (m_ScreenDataType == ScreenDataTypes.Grabbable)
            {
                // Rigidody for maniulating with physics such as gravity and collisions
                m_Rigidbody = AddOrGetComponent<Rigidbody>();

                // Precise rigidbody collision detection & transform
                m_Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }

            // Generate a scalable mesh and fit the mesh renderer into it.
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);

            // Scale the box collider based on the mesh
            ScaleCollider(m_Width, m_Height);
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }

        /// <summary>
        /// Sets the width, lets the screen type decide whether the height follows or the texture is
        /// recentered, then rebuilds the mesh and collider; ignoreScreenType skips both the lock
        /// and the adjustment.
        /// </summary>
        public virtual void ChangeWidth(float width, bool ignoreScreenType = false)
        {
            // Zero and negative widths are ignored, so the mesh never collapses or flips.
            if (width <= 0) return;
            // A FixedHeight screen derives its width from its height, so a direct width change is
            // refused unless the caller overrides it.
            if (m_ScreenType == ScreenTypes.FixedHeight && !ignoreScreenType) return;
            m_Width = width;

            if (!ignoreScreenType)
            {
                switch (m_ScreenType)
                {
                    // Adjust height if screen type is fixed width
                    case ScreenTypes.FixedWidth:
                        // For example, width 3.2 gives height 3.2 / (16/9) = 1.8.
                        m_Height = m_Width / m_ContentRatio;
                        break;

                    // Canvas will strech when width is changed if screen type is fixed width and fixed height
                    case ScreenTypes.FixedWidthAndFixedHeight:
                        // Both dimensions are free here, so the 16:9 texture is rescaled to the
                        // new aspect instead.
                        CenterContentInMesh();
                        break;
                }
            }

            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        /// <summary>
        /// Only stores the values and rebuilds nothing, so the caller has to regenerate the mesh
        /// and collider or rely on a later Awake or AfterDeserialization.
        /// </summary>
        public void SetData(float height, float width, bool isDoubleSided, ScreenTypes screenType, bool hasShadow)
        {
            m_Height = height;
            m_Width = width;
            m_IsDoubleSided = isDoubleSided;
            m_ScreenType = screenType;
            m_HasShadow = hasShadow;
        }

        /// <summary>
        /// Mirrors ChangeWidth: FixedWidth screens refuse the change, FixedHeight screens derive
        /// the width, and both-fixed screens recenter the texture.
        /// </summary>
        public virtual void ChangeHeight(float height, bool ignoreScreenType = false)
        {
            if (height <= 0) return;
            if (m_ScreenType == ScreenTypes.FixedWidth && !ignoreScreenType) return;
            m_Height = height;

            if (!ignoreScreenType)
            {
                switch (m_ScreenType)
                {
                    case ScreenTypes.FixedHeight:
                        // For example, height 1.8 gives width 1.8 × 16/9 = 3.2.
                        m_Width = m_Height * m_ContentRatio;
                        break;

                    case ScreenTypes.FixedWidthAndFixedHeight:
                        CenterContentInMesh();
                        break;
                }
            }

            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        /// <summary>
        /// Only the mesh is rebuilt, because the collider size does not depend on sidedness.
        /// </summary>
        public void ChangeIsDoubleSided(bool isDoubleSided)
        {
            m_IsDoubleSided = isDoubleSided;
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
        }

        /// <summary>
        /// Sets the new type, then lets AdjustSize resize the dimensions to match it; nothing
        /// happens before a material exists.
        /// </summary>
        public void ChangeScreenType(ScreenTypes screenType)
        {
            if (m_MeshRenderer == null || m_MeshRenderer.material == null) return;
            m_ScreenType = screenType;
            // Clears any stretch left by CenterContentInMesh, so that FixedWidth and FixedHeight
            // screens show the texture one to one again.
            m_MeshRenderer.material.mainTextureOffset = new Vector2(0, 0);
            m_MeshRenderer.material.mainTextureScale = new Vector2(1f, 1f);

            AdjustSize();
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
        }

        public virtual void ChangeHasShadow(bool value)
        {
            m_HasShadow = value;
            if (m_MeshRenderer == null) return;
            m_MeshRenderer.shadowCastingMode = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Only stores the type; the rigidbody, grab and teleport components are added in
        /// HandleHopperAssets.
        /// </summary>
        public void ChangeScreenDataType(ScreenDataTypes screenDataType)
        {
            m_ScreenDataType = screenDataType;
        }

        /// <summary>
        /// Only stores the flag; it is applied as isKinematic in HandleHopperAssets and as
        /// useGravity at the end of a fly-back.
        /// </summary>
        public void SetGravity(bool value)
        {
            m_HasGravity = value;
        }

        public override List<string> GetAssetReferences()
        {
            return null; // No assets
        }

        /// <summary>
        /// Rebuilds every runtime component from the loaded fields, in the same order as Awake,
        /// then adds interaction components and records the origin for fly-back.
        /// </summary>
        public override void AfterDeserialization()
        {
            m_MeshFilter = AddOrGetComponent<MeshFilter>();

            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();

            // Deafult Mesh Visual to display content
            int cull = Shader.PropertyToID("_Cull");
            m_MeshRenderer.material = MaterialHelper.CreateURPSimpleLitMaterial();
            m_MeshRenderer.material.SetFloat(cull, 0);

            ChangeHasShadow(m_HasShadow);
            ChangeScreenDataType(m_ScreenDataType);

            // Generate a scalable mesh and fit the mesh renderer into it.
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);

            // Scale the box collider based on the mesh
            ScaleCollider(m_Width, m_Height);

            // Physics, grab and teleport components are added only when the base class flag allows
            // shallow asset loading.
            if (DataComponentBase.LoadShallowAssets) HandleHopperAssets();

            m_OnGrabSignalConnector.Setup();

            // Runs as a coroutine because TransformData may not exist yet on this GameObject.
            StartCoroutine(SetOriginalPositionAfterDeserialization());
        }

        public void ToggleFlyBack(bool toggle)
        {
            m_FlyBack = toggle;
        }

        public void SetFlyBack(bool flyback)
        {
            m_FlyBack = flyback;
        }

        public void ChangeFlyBackTime(float time)
        {
            m_FlyBackTime = time;
        }

        public void ChangeFlyBackDelay(float delay)
        {
            m_FlyBackDelay = delay;
        }

        /// <summary>
        /// Turns the screen into either a physics grabbable or a teleport surface, depending on
        /// m_ScreenDataType; any other type gets neither.
        /// </summary>
        protected void HandleHopperAssets()
        {
            // Setup physics
            if (m_ScreenDataType == ScreenDataTypes.Grabbable)
            {
                // Rigidody for maniulating with physics such as gravity and collisions
                m_Rigidbody = AddOrGetComponent<Rigidbody>();

                // Precise rigidbody collision detection & transform
                m_Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;

                // Without gravity the body is made kinematic, so it stays where it is released.
                m_Rigidbody.isKinematic = !m_HasGravity;

                MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider collider in colliders)
                {
                    if (collider.sharedMesh != null)
                    {
                        // Unity requires mesh colliders on a non-kinematic rigidbody to be convex;
                        // colliders without a mesh are left as they are.
                        collider.convex = true;
                    }
                }

                // Components required for drag n drop
                XRGrabInteractable interactable = AddOrGetComponent<XRGrabInteractable>();
                gameObject.layer = INTERACTABLE_LAYER;
                // Shifting 1 by the layer index builds a mask containing only that interaction
                // layer.
                interactable.interactionLayers = 1 << INTERACTABLE_LAYER;
                interactable.useDynamicAttach = true;
                interactable.matchAttachPosition = true;
                interactable.matchAttachRotation = true;
                interactable.snapToColliderVolume = true;
                interactable.reinitializeDynamicAttachEverySingleGrab = true;
                interactable.selectEntered.AddListener(evt => OnSelectEntered());
                interactable.selectExited.AddListener(evt => OnSelectExited());
                // Only direct children are moved to the interactable layer; deeper descendants
                // keep their layers.
                int childCount = transform.childCount;
                for (int i = 0; i < childCount; i++)
                    transform.GetChild(i).gameObject.layer = INTERACTABLE_LAYER;
            }
            // Add teleport area
            else if (m_ScreenDataType == ScreenDataTypes.SolidAndTeleport)
            {
                TeleportationArea teleportArea = AddOrGetComponent<TeleportationArea>();
                // Uses the first TeleportationProvider found in the scene.
                teleportArea.teleportationProvider = GameObject.FindFirstObjectByType<TeleportationProvider>();
                // Only interactors on the teleport interaction layer can target this area.
                teleportArea.interactionLayers = 1 << TELEPORT_LAYER;
                teleportArea.matchDirectionalInput = true;
            }
        }

        /// <summary>
        /// Called from the grab listener, which is registered only in the Grabbable branch of
        /// HandleHopperAssets, where m_Rigidbody is also assigned.
        /// </summary>
        public void OnSelectEntered()
        {
            // Removes any position or rotation locks so the grabbed body can move freely.
            m_Rigidbody.constraints = RigidbodyConstraints.None;
            HandleFlyBackOnSelectEntered();
            ObjectIdentifierData objectIdentifierData = gameObject.GetComponent<ObjectIdentifierData>();
            if (objectIdentifierData != null)
            {
                // The connector gets the identifier data looked up by this object's Guid through
                // ObjectManager, not the local component.
                m_OnGrabSignalConnector.SetObject(ObjectManager.Instance.GetObjectIdentifierData(objectIdentifierData.Guid));
            }
        }

        public void OnSelectExited()
        {
            HandleFlyBackOnSelectExited();
            if (gameObject.GetComponent<ObjectIdentifierData>() != null)
            {
                m_OnGrabSignalConnector.SetObject(null);
            }
        }

        /// <summary>
        /// Stops a fly-back that is still running, so the object does not fight the hand that grabs
        /// it.
        /// </summary>
        private void HandleFlyBackOnSelectEntered()
        {
            if (m_FlyBackCoroutine == null) return;
            //  Do not fly back when object is grabbed
            StopCoroutine(m_FlyBackCoroutine);
            m_FlyBackCoroutine = null;
        }

        /// <summary>
        /// Does nothing unless fly-back is enabled; otherwise the released object stays where
        /// physics leaves it.
        /// </summary>
        private void HandleFlyBackOnSelectExited()
        {
            if (!m_FlyBack) return;
            // Fly back to its original position and rotation after it was grabbed
            m_FlyBackCoroutine = StartCoroutine(FlyBackCoroutine());
        }

        /// <summary>
        /// GetComponentsInChildren also returns this GameObject's own colliders; only the enabled
        /// ones are kept, so re-enabling later restores just those.
        /// </summary>
        private HashSet<Collider> GetAllActiveEnabledCollidersInChildren()
        {
            HashSet<Collider> ret = new HashSet<Collider>();
            Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(false); // includeInactive = false;
            foreach (Collider collider in colliders)
            {
                if (collider.enabled)
                {
                    ret.Add(collider);
                }
            }
            return ret;
        }

        /// <summary>
        /// Waits m_FlyBackDelay seconds, then moves the object back over m_FlyBackTime seconds in
        /// equal per-frame fractions of the offset measured at the start. Colliders are disabled
        /// and the body is kinematic during the flight. It checks m_FlyBack before and after the
        /// delay.
        /// </summary>
        private System.Collections.IEnumerator FlyBackCoroutine()
        {
            // if FlyBack() was set to false after FlyBackCoroutine was running, exit coroutine
            if (!m_FlyBack)
            {
                m_FlyBackCoroutine = null;
                yield break;
            }

            float flyBackTimer = 0f;
            // wait some time after object is dropped
            while (flyBackTimer < m_FlyBackDelay)
            {
                flyBackTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (!m_FlyBack)
            {
                // after delay, if FlyBack() was set to false after FlyBackCoroutine started, exit coroutine
                m_FlyBackCoroutine = null;
                yield break;
            }

            // Disable colliders to not collide with terrain colliders so it doesn't get spat at a weird angle
            HashSet<Collider> localColliders = GetAllActiveEnabledCollidersInChildren();
            if (localColliders != null && localColliders.Count > 0)
            {
                foreach (Collider localCollider in localColliders)
                {
                    localCollider.enabled = false;
                }
            }

            // Calculate translation, rotation, and scale var to fly back to its original position
            m_Rigidbody.isKinematic = true;
            flyBackTimer = 0;
            Vector3 flyDirection = transform.position - m_OriginalPosition;
            // DeltaAngle takes the short way round. For example, original y 350 and current y 10
            // give 20, so the object turns back 20 degrees and not 340.
            Vector3 rotateDirection = new Vector3(Mathf.DeltaAngle(m_OriginalRotation.x, transform.eulerAngles.x),
                Mathf.DeltaAngle(m_OriginalRotation.y, transform.eulerAngles.y), Mathf.DeltaAngle(m_OriginalRotation.z, transform.eulerAngles.z)); // the short way round
            Vector3 scaleDirection = transform.localScale - m_OriginalScale;

            // For example, with an offset of (2,0,0), FlyBackTime 1 and frames of 0.02 s, each
            // frame moves back 0.04; the frame where the timer reaches 1 snaps to the exact
            // origin.
            while (flyBackTimer < m_FlyBackTime)
            {
                flyBackTimer += Time.deltaTime;

                // if position, rotation and scale are at their original state, fly back is done. exit loop.
                if (transform.position == m_OriginalPosition && transform.eulerAngles == m_OriginalRotation && transform.localScale == m_OriginalScale)
                    break;

                // if this is the last frame, set position, rotation and scale to original state to make sure it is as accurate as possible.
                if (flyBackTimer >= m_FlyBackTime)
                {
                    transform.position = m_OriginalPosition;
                    transform.eulerAngles = m_OriginalRotation;
                    transform.localScale = m_OriginalScale;
                }
                // if not, calculate next step and continue the loop. 
                else
                {
                    // Each step is the same fraction of the starting offset, so the motion is
                    // linear in time and does not ease.
                    var timeRatio = Time.deltaTime / m_FlyBackTime;
                    var nextPosChange = flyDirection * timeRatio;
                    var nextRotChange = rotateDirection * timeRatio;
                    var nextScaleChange = scaleDirection * timeRatio;

                    transform.position -= nextPosChange;
                    transform.eulerAngles -= nextRotChange;
                    transform.localScale -= nextScaleChange;
                }

                yield return new WaitForEndOfFrame();
            }

            // Re-enable previously-enabled colliders since fly back has been completed
            if (localColliders != null && localColliders.Count > 0)
            {
                foreach (Collider localCollider in localColliders)
                {
                    localCollider.enabled = true;
                }
            }

            // Reset velocity, angular velocity, and set isKinimatic to false
            m_Rigidbody.linearVelocity = Vector3.zero;
            m_Rigidbody.angularVelocity = Vector3.zero;
            m_Rigidbody.isKinematic = false;
            m_Rigidbody.useGravity = m_HasGravity;

            m_FlyBackCoroutine = null;
            yield return null;
        }

        /// <summary>
        /// Polls once per frame until TransformData exists, then copies its saved world position,
        /// rotation and scale as the fly-back target.
        /// </summary>
        private System.Collections.IEnumerator SetOriginalPositionAfterDeserialization()
        {
            // Wait for TransformData to be deserialized
            while (gameObject.GetComponent<TransformData>() == null) yield return null;

            TransformData transformData = gameObject.GetComponent<TransformData>();
            m_OriginalPosition = transformData.WorldPosition;
            m_OriginalRotation = transformData.Rotation;
            m_OriginalScale = transformData.Scale;
        }

        /// <summary>
        /// Builds a four-vertex quad from width and height and assigns it to the given filter, or
        /// to m_MeshFilter when none is given; it returns without building anything when neither
        /// exists.
        /// </summary>
        protected void GenerateMesh(float width, float height, bool isDoubleSided, ScreenTypes screenType, MeshFilter meshFilter = null)
        {
            if (meshFilter == null && m_MeshFilter == null) return;
            // Create a mesh and define its vertices
            Mesh mesh = new Mesh();
            // The quad's pivot is its bottom-left corner, and it extends along +x and +y.
            Vector3[] vertices = new Vector3[]
            {
                new Vector3(0f, 0f, 0f),
                new Vector3(width, 0f, 0f),
                new Vector3(0f, height, 0f),
                new Vector3(width, height, 0f),
            };
            mesh.vertices = vertices;

            // Define the triangles
            int[] frontTriangles = new int[] { 0, 2, 1, 2, 3, 1 };
            mesh.triangles = frontTriangles;

            // Define the normals
            Vector3[] normals = new Vector3[]
            {
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward
            };
            mesh.normals = normals;

            // Define the UV coordinates
            Vector2[] uvs = new Vector2[]
            {
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f)
            };
            mesh.uv = uvs;

            // If the screen is being modified by an interaction, call this function after interaction modifications completed.
            if (meshFilter == null) m_MeshFilter.mesh = mesh;
            else meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Sizes a thin box collider to the quad; it is 0.01 deep.
        /// </summary>
        protected virtual void ScaleCollider(float width, float height)
        {
            // Create or get an existing box collider
            BoxCollider boxCollider = AddOrGetComponent<BoxCollider>();
            boxCollider.size = new Vector3(width, height, 0.01f);
            // The center is offset by half the size because the quad starts at its corner rather
            // than its middle; the existing z center is kept.
            boxCollider.center = new Vector3(width / 2f, height / 2f, boxCollider.center.z);
        }

        /// <summary>
        /// Keeps the 16:9 texture undistorted on a free-aspect quad by widening the UV range along
        /// the longer axis and shifting it by half the excess.
        /// </summary>
        protected void CenterContentInMesh()
        {
            if (m_MeshRenderer == null || m_MeshRenderer.material == null) return;

            // Scale the material's texture based on the mesh
            if (m_Width <= m_Height * m_ContentRatio)
            {
                // For example, width 1.6 and height 1.8 give h×r 3.2, scale y 2 and offset −0.5,
                // so the V range runs from −0.5 to 1.5 and one texture copy spans the middle half.
                m_MeshRenderer.material.mainTextureScale = new Vector2(1f, m_Height * m_ContentRatio / m_Width);
                m_MeshRenderer.material.mainTextureOffset = new Vector2(0, -((m_Height * m_ContentRatio) - m_Width) / m_Width / 2f);
            }
            else
            {
                // For example, width 3.2 and height 0.9 give h×r 1.6, scale x 2 and offset −0.5,
                // so one texture copy spans the middle half of the width.
                m_MeshRenderer.material.mainTextureScale = new Vector2(m_Width / m_Height / m_ContentRatio, 1f);
                m_MeshRenderer.material.mainTextureOffset = new Vector2(-(m_Width - (m_Height * m_ContentRatio)) / (m_Height * m_ContentRatio) / 2f, 0);
            }
        }

        /// <summary>
        /// Brings the dimensions into line with the current screen type; ignoreScreenType bypasses
        /// the lock that would otherwise block the dependent side.
        /// </summary>
        protected void AdjustSize()
        {
            switch (m_ScreenType)
            {
                case ScreenTypes.FixedWidth:
                    float setHeight = m_Width / m_ContentRatio;
                    ChangeHeight(setHeight, true);
                    break;
                case ScreenTypes.FixedHeight:
                    float setWidth = m_Height * m_ContentRatio;
                    ChangeWidth(setWidth, true);
                    break;
                case ScreenTypes.FixedWidthAndFixedHeight:
                    CenterContentInMesh();
                    break;
            }
        }
    }
}
