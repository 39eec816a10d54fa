/*
 * An abstract Unity component that keeps a float value and the look of a movable handle in step
 * with a SignalConnector and the scene. Init runs from both Awake and AfterDeserialization: it
 * clears every child and builds a fresh "Visuals" container. The handle under that container comes
 * from one of three sources: an instantiated model asset, a generated default object, or an
 * existing location object that is reparented under it. Model position is applied to the
 * container, while rotation and scale are applied to the handle. Outgoing values go through the
 * connector, and incoming float signals are routed back into ChangeValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;
using Newtonsoft.Json;

namespace WorldBuilder.Core.Components
{
    public abstract class ValueInteractableData : DataComponentBase
    {        
        /// <summary>
        /// Chooses where the handle comes from: Asset loads a model by GUID, and Object adopts a
        /// scene object looked up by m_ObjectGuid.
        /// </summary>
        [Serializable]
        public enum ModelSources
        {
            Asset,
            Object,
        }

        /// <summary>
        /// Starts at the midpoint 0.5 until it is deserialized or changed.
        /// </summary>
        [JsonProperty("Value")]
        protected float m_Value = 0.5f;
        /// <summary>
        /// Carries floats both ways: ChangeValue sends through it, and AfterDeserialization
        /// subscribes ChangeValueFromSignal to its incoming float actions.
        /// </summary>
        [JsonProperty("ValueSignalConnector")]
        protected SignalConnector m_ValueSignalConnector = new SignalConnector(SignalTypes.Float, SignalTypes.Float);
        
        [JsonProperty("ModelSource")]
        protected ModelSources m_ModelSource;
        [JsonProperty("ModelAssetGuid")]
        protected string m_ModelAssetGuid;
        [JsonProperty("ModelPosition")]
        protected Vector3 m_ModelPosition = Vector3.zero;
        [JsonProperty("ModelRotation")]
        protected Vector3 m_ModelRotation = Vector3.zero;
        [JsonProperty("ModelScale")]
        protected Vector3 m_ModelScale = Vector3.one;
        /// <summary>
        /// Starts as an empty string, but ChangeObjectGuid sets it to null when clearing, so
        /// readers must handle both empty and null.
        /// </summary>
        [JsonProperty("ObjectGuid")]
        protected string m_ObjectGuid = "";

        [JsonIgnore]
        protected const string VISUALS_GAME_OBJECT_NAME = "Visuals";
        [JsonIgnore]
        protected const string HANDLE_GAME_OBJECT_NAME = "Handle";

        /// <summary>
        /// Applied to this object and, through SetLayer, to its whole hierarchy, including any
        /// adopted handle.
        /// </summary>
        private const int TOOLS_LAYER = 28;
        
        [JsonIgnore]
        protected MeshFilter m_MeshFilter;
        [JsonIgnore]
        protected MeshRenderer m_MeshRenderer;

        [JsonIgnore]
        protected Transform m_Handle;
        [JsonIgnore]
        protected Transform m_Visuals;
        [JsonIgnore]
        protected Transform m_ObjectTransform;
        /// <summary>
        /// Non-null while SetObjectCoroutine is running; SetModel uses it to avoid starting a
        /// second coroutine.
        /// </summary>
        [JsonIgnore]
        protected Coroutine m_SetObjectCoroutine;

        /// <summary>
        /// Used as the base colour of the material that SetDefaultModel builds.
        /// </summary>
        [JsonIgnore]
        protected Color m_DefaultModelColor = Color.gray;

        [JsonIgnore]
        public float Value => m_Value;
        [JsonIgnore]
        public SignalConnector ValueSignalConnector => m_ValueSignalConnector;
        [JsonIgnore]
        public string ModelAssetGuid => m_ModelAssetGuid;
        [JsonIgnore]
        public Vector3 ModelPosition => m_ModelPosition;
        [JsonIgnore]
        public Vector3 ModelRotation => m_ModelRotation;
        [JsonIgnore]
        public Vector3 ModelScale => m_ModelScale;
        [JsonIgnore]
        public string ObjectGuid => m_ObjectGuid;
        [JsonIgnore]
        public ModelSources ModelSource => m_ModelSource;

        void Awake()
        {
            Init();
        }

        /// <summary>
        /// Destroy is deferred until the end of the frame, so the old children still exist while
        /// the new container is being created. The container gets no handle here; a handle is
        /// created later by SetModel, SetModelAsset or TrySetLocationObjectAsHandle.
        /// </summary>
        protected virtual void Init()
        {
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            gameObject.layer = TOOLS_LAYER;

            GameObject visualsGo = new GameObject();
            visualsGo.name = VISUALS_GAME_OBJECT_NAME;

            m_Visuals = visualsGo.transform;
            m_Visuals.parent = transform;
            m_Visuals.localRotation = Quaternion.identity;

            // Only position goes on the container, so the offset survives when handles are
            // swapped; rotation and scale wait for a handle.
            ApplyModelPosition(m_ModelPosition);
        }

        public override void AfterDeserialization()
        {
            // Rebuilds the visuals container, because deserialization replaces the field values
            // after Awake has already built one.
            Init();

            //Update the event handle
            m_ValueSignalConnector.IncomingFloatActions -= ChangeValueFromSignal;
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // method runs more than once on the same instance.
            m_ValueSignalConnector.IncomingFloatActions += ChangeValueFromSignal;
            m_ValueSignalConnector.Setup();
        }

        /// <summary>
        /// Reports the model asset only when its GUID parses and is not Guid.Empty. For example, ""
        /// or "abc" returns null. When there are no references, the method returns null rather than
        /// an empty list.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            List<string> refs = new List<string>();
            Guid modelAssetGuid;
            if (!String.IsNullOrEmpty(m_ModelAssetGuid) && System.Guid.TryParse(m_ModelAssetGuid, out modelAssetGuid) && modelAssetGuid != Guid.Empty)
            {
                refs.Add(m_ModelAssetGuid);
            }

            return refs.Count > 0 ? refs : null;
        }

        /// <summary>
        /// Virtual, so subclasses can hook value changes; OnValueChanged does the same work but
        /// bypasses any override.
        /// </summary>
        public virtual void ChangeValue(float value)
        {
            m_Value = value;
            m_ValueSignalConnector?.SetFloat(m_Value, true);
        }

        public void ChangeModelPosition(Vector3 newPosition)
        {
            m_ModelPosition = newPosition;
            ApplyModelPosition(m_ModelPosition);
            // Re-sends the unchanged value through the connector after the geometry change.
            ChangeValue(m_Value);
        }

        /// <summary>
        /// Rejects the whole vector if any axis is outside [-180, 180]. For example, (0, 190, 0)
        /// returns without storing or applying anything, and without re-sending the value.
        /// </summary>
        public void ChangeModelRotation(Vector3 newRotation)
        {
            //Local rotation Euler clamps at -180/180 for each axis, without this the model isn't able to do a full rotation.
            if(newRotation.x < -180 || newRotation.x > 180 || newRotation.y < -180 || newRotation.y > 180 || newRotation.z < -180 || newRotation.z > 180)
            {
                return;
            }

            m_ModelRotation = newRotation;
            ApplyModelRotation(m_ModelRotation);
            ChangeValue(m_Value);
        }

        public void ChangeModelScale(Vector3 newScale)
        {
            m_ModelScale = newScale;
            ApplyModelScale(m_ModelScale);
            ChangeValue(m_Value);
        }

        /// <summary>
        /// Guid.Empty means detach. Any other id is passed to TrySetLocationObjectAsHandle with
        /// repositioning on. Its message is non-null only for the layer and child-object
        /// rejections; an unknown object, or a source other than Object, also yields null.
        /// </summary>
        public virtual void ChangeObjectGuid(Guid id, out string errorMessage)
        {
            if (id == Guid.Empty)
            {
                Guid objectGuid;
                //Need to update Handle before setting the GUID string to empty
                if (Guid.TryParse(m_ObjectGuid, out objectGuid))
                {
                    ObjectIdentifierData objectInLocation = ObjectManager.Instance.GetObjectIdentifierData(objectGuid);
                    if (objectInLocation != null)
                    {
                        DisconnectLocationObjectHandle(objectInLocation);
                    }
                }

                m_Handle = null;
                // Set to null, not an empty string; Guid.TryParse on null simply fails, so later
                // parses treat this as "no object".
                m_ObjectGuid = null;
                errorMessage = null;
                return;
            }
            
            errorMessage = TrySetLocationObjectAsHandle(id.ToString(), true);
        }

        /// <summary>
        /// The current handle is destroyed on every path before the new model is built.
        /// </summary>
        public virtual void SetModelAsset(Guid modelAssetGuid)
        {
            if (m_Handle != null)
            {
                Destroy(m_Handle.gameObject);
            }

            if (modelAssetGuid == Guid.Empty)
            {
                // Stores the Guid.Empty string, which GetAssetReferences then leaves out of its
                // references.
                m_ModelAssetGuid = modelAssetGuid.ToString();
                SetDefaultModel();
                return;
            }

            GameObject assetObject = this.GetObjectFromAssetGuid<GameObject>(modelAssetGuid);
            //Fall back to the default model instead of leaving the value interactable empty if the asset fails to load for any reason
            if (assetObject == null)
            {
                m_ModelAssetGuid = Guid.Empty.ToString();
                SetDefaultModel();
                return;
            }

            // Instantiated under the container, so the model picks up the stored position offset
            // from it.
            GameObject handleGo = Instantiate(assetObject, m_Visuals);
            handleGo.name = HANDLE_GAME_OBJECT_NAME;

            m_Handle = handleGo.transform;
            
            ApplyModelScale(m_ModelScale);
            ApplyModelRotation(m_ModelRotation);
            // The GUID is recorded only after the asset has loaded; on failure, the Guid.Empty
            // string is stored instead.
            m_ModelAssetGuid = modelAssetGuid.ToString();
            SetHandleRigidbodyProperties();
            // Set on the root recursively, so every part of the instantiated model ends up on the
            // tools layer too.
            SetLayer(gameObject, TOOLS_LAYER);
        }

        /// <summary>
        /// Builds a handle with a URP lit opaque material tinted with m_DefaultModelColor. The
        /// MeshFilter is added without assigning a mesh in this method.
        /// </summary>
        public virtual void SetDefaultModel()
        {
            Material mat = MaterialHelper.CreateURPLitMaterial();
            mat.name = "ZoneMaterial";
            MaterialHelper.SetSurfaceType(mat, MaterialHelper.SurfaceType.Opaque);
            mat.SetColor("_BaseColor", m_DefaultModelColor);

            GameObject go = new GameObject(HANDLE_GAME_OBJECT_NAME);
            go.transform.parent = m_Visuals;
            m_Handle = go.transform;

            m_MeshFilter = go.AddComponent<MeshFilter>();
            m_MeshRenderer = go.AddComponent<MeshRenderer>();

            m_MeshRenderer.sharedMaterial = mat;

            m_Handle.transform.localPosition = Vector3.zero;
            
            ApplyModelScale(m_ModelScale);
            ApplyModelRotation(m_ModelRotation);

            SetHandleRigidbodyProperties();
            SetLayer(gameObject, TOOLS_LAYER);
        }

        /// <summary>
        /// Null or empty falls back to the default model. Any other string goes through Guid.Parse,
        /// which throws FormatException if the string is not a valid GUID.
        /// </summary>
        public void SetModelAsset(string guidString)
        {
            if (String.IsNullOrEmpty(guidString))
            {
                SetModelAsset(Guid.Empty);
                return;
            }
            
            SetModelAsset(Guid.Parse(guidString));
        }

        /// <summary>
        /// Switching to Object ignores the error message from TrySetLocationObjectAsHandle.
        /// Switching to Asset first releases any adopted object (the release is null-safe) and then
        /// reloads the stored model asset.
        /// </summary>
        public void ChangeModelSource(ModelSources modelSource)
        {
            m_ModelSource = modelSource;
            if(modelSource == ModelSources.Object)
            {
                if (m_Handle != null)
                {
                    Destroy(m_Handle.gameObject);
                }
                TrySetLocationObjectAsHandle(m_ObjectGuid, true);
            }
            else if (modelSource == ModelSources.Asset)
            {
                ObjectIdentifierData objectInLocation = ObjectManager.Instance.GetObjectIdentifierData(m_ObjectGuid);
                DisconnectLocationObjectHandle(objectInLocation);
                SetModelAsset(m_ModelAssetGuid);
            }
        }

        protected void ChangeValueFromSignal(float oldValue, float newValue)
        {
            ChangeValue(newValue);
        }

        /// <summary>
        /// The Asset branch builds the handle straight away. The Object branch defers adoption to a
        /// per-frame coroutine and starts it only when none is already running.
        /// </summary>
        protected void SetModel()
        {
            if(m_ModelSource == ModelSources.Asset)
            {
                SetModelAsset(m_ModelAssetGuid);
            }
            else if (m_ModelSource == ModelSources.Object && m_SetObjectCoroutine == null)
            {
                m_SetObjectCoroutine = StartCoroutine(SetObjectCoroutine());
            }
        }

        /// <summary>
        /// Tries to set a location object as the value interactable's handle
        /// </summary>
        /// <param name="objectGuid">The GUID of the object to set as the handle</param>
        /// <param name="setPosToObjectPos">If true, sets the value interactable's position to that of the object, so the handle appears in the same place as the object</param>
        /// <returns>An error message, as a string, if the handle fails to set. Otherwise, null.</returns>
        protected virtual string TrySetLocationObjectAsHandle(string objectGuid, bool setPosToObjectPos = false)
        {
            // Returns null here, the same as on success, so a null result does not prove that a
            // handle was attached.
            if (m_ModelSource != ModelSources.Object)
            {
                return null;
            }

            ObjectIdentifierData objectInLocation = ObjectManager.Instance.GetObjectIdentifierData(objectGuid);
           
            //Make sure the object exists in the scene graph
            if (objectInLocation == null)
            {
                return null;
            }

            // Checks the object itself and its direct children only; deeper descendants are not
            // inspected.
            if (!AreAllChildrenOnLayer(objectInLocation.gameObject, DEFAULT_LAYER))
            {
                return "Tried to set non-default-layer object as a handle for a value interactable. This is not allowed.";
            }

            Guid parentGuid;
            // Any parent GUID that parses and is not Guid.Empty marks the object as a child, so it
            // is refused.
            if (Guid.TryParse(objectInLocation.ParentGuidAsString, out parentGuid) && parentGuid != Guid.Empty)
            {
                return "Tried to set a child object as a handle for a value interactable. This is not allowed.";
            }

            // The GUID is stored only after both checks pass, so a rejected object leaves the
            // previous value in place.
            m_ObjectGuid = objectGuid;

            // A previous location-object handle is released back to the scene, while an asset or
            // default-model handle is destroyed.
            if (m_Handle != null)
            {
                ObjectIdentifierData oldHandleObject = m_Handle.gameObject.GetComponent<ObjectIdentifierData>();
                if (oldHandleObject != null)
                {
                    DisconnectLocationObjectHandle(oldHandleObject);
                }
                else
                {
                    Destroy(m_Handle.gameObject);
                }
            }

            if (setPosToObjectPos)
            {
                SetPositionToObjectPosition(objectInLocation);
            }

            //Have to parent the object to the visuals parent to reflect the local rotation and scale before setting up a rigidbody
            objectInLocation.transform.SetParent(m_Visuals);

            m_Handle = objectInLocation.transform;
            m_ObjectTransform = objectInLocation.transform;
            // Turned off while the object is adopted; DisconnectLocationObjectHandle turns it back
            // on.
            objectInLocation.SetReconstructParent(false);

            SetHandleRigidbodyProperties();
            // The adopted object was required to be on DEFAULT_LAYER, and the disconnect step
            // restores exactly that layer.
            SetLayer(gameObject, TOOLS_LAYER);

            return null;
        }

        /// <summary>
        /// Same effect as ChangeValue, but non-virtual, so subclass overrides of ChangeValue are
        /// not run.
        /// </summary>
        protected void OnValueChanged(float newValue)
        {
            m_Value = newValue;
            m_ValueSignalConnector?.SetFloat(m_Value, true);
        }

        protected abstract void SetPositionToObjectPosition(ObjectIdentifierData objectInLocation);

        /// <summary>
        /// Builds a box centred on the origin with 24 vertices, 4 per face. Each face has its own
        /// normals, so the edges shade flat. Faces come in the order -Z, +Z, +X, -X, +Y, -Y, two
        /// triangles each, and no UVs are set.
        /// </summary>
        protected Mesh GenerateCubeMesh(float width, float height, float depth)
        {
            float hw = width/2.0f;
            float hh = height / 2.0f;
            float hd = depth / 2.0f;

            // A negative size only flips the sign of the half-extent back to positive. For
            // example, width -2 gives hw = -1, which becomes 1, so it produces the same box as
            // width 2.
            if (width < 0) hw *= -1;
            if (height < 0) hh *= -1;
            if (depth < 0) hd *= -1;

            Vector3[] vertices = new Vector3[]
            {
                new Vector3(-hw, hh, -hd),
                new Vector3(hw, hh, -hd),
                new Vector3(hw, -hh, -hd),
                new Vector3(-hw, -hh, -hd),
                new Vector3(-hw, hh, hd),
                new Vector3(-hw, -hh, hd),
                new Vector3(hw, -hh, hd),
                new Vector3(hw, hh, hd),
                new Vector3(hw, hh, -hd),
                new Vector3(hw, hh, hd),
                new Vector3(hw, -hh, hd),
                new Vector3(hw, -hh, -hd),
                new Vector3(-hw, hh, hd),
                new Vector3(-hw, hh, -hd),
                new Vector3(-hw, -hh, -hd),
                new Vector3(-hw, -hh, hd),
                new Vector3(-hw, hh, hd),
                new Vector3(hw, hh, hd),
                new Vector3(hw, hh, -hd),
                new Vector3(-hw, hh, -hd),
                new Vector3(-hw, -hh, hd),
                new Vector3(-hw, -hh, -hd),
                new Vector3(hw, -hh, -hd),
                new Vector3(hw, -hh, hd)

            };

            int[] triangles = new int[]
            {
                0, 1, 2,
                2, 3, 0,
                4, 5, 6,
                6, 7, 4,
                8, 9, 10,
                10, 11, 8,
                12, 13, 14,
                14, 15, 12,
                16, 17, 18,
                18, 19, 16,
                20, 21, 22,
                22, 23, 20
            };

            Vector3[] normals = new Vector3[]
            {
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0)
            };

            Mesh newMesh = new Mesh
            {
                vertices = vertices,
                triangles = triangles,
                normals = normals
            };

            return newMesh;
        }

        /// <summary>
        /// Requires a non-null m_Handle. An existing Rigidbody on an adopted object is reused
        /// rather than duplicated, and it is made kinematic without gravity so physics never moves
        /// the handle.
        /// </summary>
        private void SetHandleRigidbodyProperties()
        {
            Rigidbody rb = m_Handle.gameObject.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = m_Handle.gameObject.AddComponent<Rigidbody>();
            }
            rb.useGravity = false;
            rb.interpolation = RigidbodyInterpolation.None;
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rb.isKinematic = true;
        }

        /// <summary>
        /// Recurses through the entire hierarchy, unlike AreAllChildrenOnLayer, which looks only
        /// one level down.
        /// </summary>
        private void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            int childCount = go.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                SetLayer(child, layer);
            }
        }

        private void ApplyModelPosition(Vector3 modelPosition)
        {
            m_Visuals.localPosition = modelPosition;
        }

        /// <summary>
        /// While there is no handle the stored value is not applied here; the handle-building
        /// methods apply it once a handle exists.
        /// </summary>
        private void ApplyModelRotation(Vector3 modelRotation)
        {
            if (m_Handle != null)
                m_Handle.localRotation = Quaternion.Euler(modelRotation);
        }

        private void ApplyModelScale(Vector3 modelScale)
        {
            if (m_Handle != null)
                m_Handle.localScale = modelScale;
        }

        private bool AreAllChildrenOnLayer(GameObject go, int layer)
        {
            if (go.layer != layer)
            {
                return false;
            }

            int childCount = go.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                if (child.layer != layer)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inspects direct children only; the object itself is checked only when
        /// checkGameObjectItself is true.
        /// </summary>
        private bool CheckForObjectIdentifierInChildren(GameObject go, bool checkGameObjectItself = false)
        {
            if (checkGameObjectItself && go.GetComponent<ObjectIdentifierData>() != null)
            {
                return true;
            }

            int childCount = go.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                if (child.GetComponent<ObjectIdentifierData>() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears m_Handle but leaves m_ObjectGuid and m_ObjectTransform unchanged.
        /// </summary>
        private void DisconnectLocationObjectHandle(ObjectIdentifierData obj)
        {
            if (obj == null)
            {
                return;
            }

            obj.SetParent(null);
            obj.SetReconstructParent(true);
            SetLayer(obj.gameObject, DEFAULT_LAYER);
            m_Handle = null;
        }

        //Setting the object as the handle is incredibly unstable if done on the same frame as the data is being created
        //This coroutine will retry until the object is not null
        protected IEnumerator SetObjectCoroutine()
        {
            // Exits at once when the stored GUID is missing, does not parse, or is Guid.Empty.
            Guid objectGuid;
            if(!Guid.TryParse(m_ObjectGuid, out objectGuid) || objectGuid == Guid.Empty)
            {
                yield break;
            }

            // Repositioning is off here, so the component keeps its own position. The loop ends
            // only when m_ObjectTransform is set; an error message from the attempt does not stop
            // the retries.
            while (m_ObjectTransform == null)
            {
                //If we still don't have an object, try to set the object and try again
                TrySetLocationObjectAsHandle(m_ObjectGuid);
                yield return null;
            }

            // Clearing the field lets SetModel start another attempt later.
            m_SetObjectCoroutine = null;
        }
    }
}
