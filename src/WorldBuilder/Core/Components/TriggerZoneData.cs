/*
 * Builds a box-shaped trigger volume on its GameObject and reports what enters it. OnPlace or
 * AfterDeserialization starts the Initialize coroutine. It makes the Rigidbody kinematic and
 * destroys an existing first child. It then asks CreateVisual for a new child carrying a trigger
 * BoxCollider and a generated mesh, waits until that child is assigned, and applies the stored
 * Width, Height and Depth through ChangeSize. On entry, OnTriggerEnter raises a flag that lasts
 * until the next Update, runs the registered callback and passes the entering object to the signal
 * connector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
	public class TriggerZoneData : DataComponentBase
	{
		[Newtonsoft.Json.JsonIgnore]
		protected static readonly Color m_MeshColor = new Color(1f, 0f, 0f, .35f);

		[Newtonsoft.Json.JsonIgnore]
		private static Dictionary<Color, Material> m_MaterialDictionary = new Dictionary<Color, Material>();

		[Newtonsoft.Json.JsonProperty("Width")]
		private float m_Width = 1f;
		[Newtonsoft.Json.JsonProperty("Height")]
		private float m_Height = 1f;
		[Newtonsoft.Json.JsonProperty("Depth")]
		private float m_Depth = 1f;

		[Newtonsoft.Json.JsonProperty("ObjectSignalConnector")]
		protected SignalConnector m_ObjectSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Object);

		[Newtonsoft.Json.JsonIgnore]
		protected GameObject m_Visual;

		[Newtonsoft.Json.JsonIgnore]
		private Rigidbody m_Rigidbody;

		[Newtonsoft.Json.JsonIgnore]
		protected Coroutine m_InitializeCoroutine = null;

		[Newtonsoft.Json.JsonIgnore]
		protected Action m_OnTriggerEnterAction = null;

		[Newtonsoft.Json.JsonIgnore]
		protected bool m_IsTriggered;

		#region Properties

		[Newtonsoft.Json.JsonIgnore]
		public float Width => m_Width;
		[Newtonsoft.Json.JsonIgnore]
		public float Height => m_Height;
		[Newtonsoft.Json.JsonIgnore]
		public float Depth => m_Depth;
		[Newtonsoft.Json.JsonIgnore]
		public SignalConnector ObjectSignalConnector => m_ObjectSignalConnector;

		[Newtonsoft.Json.JsonIgnore]
		public virtual Color Color { get { return m_MeshColor; } }

		/// <summary>
		/// When false, CreateCube adds no MeshRenderer, so SetColor finds no renderer and the zone
		/// stays invisible.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		protected virtual bool HasRenderer { get { return false; } }

		#endregion

		public void OnPlace()
		{
			// Each call rebuilds the visual, because Initialize destroys the current first child
			// first.
			StartCoroutine(Initialize());
		}

		protected virtual void Update()
		{
			if (m_IsTriggered)
			{
				m_IsTriggered = false;
			}
		}

		public override void AfterDeserialization()
		{
			StartCoroutine(Initialize());
		}

		public override List<string> GetAssetReferences()
		{
			return null;
		}

		public void ChangeSize(Vector3 size)
		{
			m_Width = size.x;
			m_Height = size.y;
			m_Depth = size.z;

			// RegenerateCubeMesh reads m_Visual without a null check, so this needs the visual to
			// exist, which Initialize ensures by waiting for it.
			RegenerateCubeMesh();
			ResizeCollider();
		}

		public void SetOnTriggerEnterFunction(Action action)
		{
			m_OnTriggerEnterAction = action;
		}

		public bool IsTriggered()
		{
			return m_IsTriggered;
		}

		protected virtual void OnTriggerEnter(Collider other)
		{
			// A disabled component returns here before touching the flag, the callback or the
			// connector.
			if (!enabled)
				return;

			// The flag and the callback fire for any entering collider, before the object check
			// below.
			m_IsTriggered = true;
			m_OnTriggerEnterAction?.Invoke();

			ObjectIdentifierData objectIdentifierData = other.GetComponentInParent<ObjectIdentifierData>();

			// On layer 26 or PLAYER_LAYER the connector is updated even when no
			// ObjectIdentifierData was found, in which case null is passed.
			if (objectIdentifierData != null || other.gameObject.layer == 26 || other.gameObject.layer == PLAYER_LAYER)
				m_ObjectSignalConnector.SetObject(objectIdentifierData);
		}

		protected IEnumerator Initialize()
		{
			// The kinematic Rigidbody groups the child's trigger collider under this object so
			// trigger messages reach this component, while physics does not move it.
			m_Rigidbody = this.AddOrGetComponent<Rigidbody>();
			m_Rigidbody.isKinematic = true;

			// The first child is taken to be the previous visual and destroyed, so repeated
			// initialization does not stack visuals.
			if(transform.childCount > 0)
                m_Visual = transform.GetChild(0).gameObject;

			if (m_Visual != null)
			{
				GameObject.Destroy(m_Visual);
				m_Visual = null;
			}

			m_ObjectSignalConnector.Setup();

			StartCoroutine(CreateVisual((visual) => 
			{ 
				m_Visual = visual;
			}));

			// CreateVisual may be overridden to take several frames; waiting here ensures
			// ChangeSize finds a child. If the callback never supplies a non-null object, this
			// coroutine waits forever.
			yield return new WaitUntil(() => { return m_Visual != null; });

			// SnapFieldData instances keep the size their visual was created with, because
			// ChangeSize is skipped.
			if (this is SnapFieldData)
				yield break;

			ChangeSize(new Vector3(m_Width, m_Height, m_Depth));
		}

		protected void SetColor(GameObject go)
		{
			if (go == null)
				return;

			Material material = null;

			// Zones with equal Color share one cached material, while a subclass returning another
			// Color gets its own entry.
			if (!m_MaterialDictionary.TryGetValue(Color, out material))
			{
				material = MaterialHelper.CreateURPLitMaterial();
				material.name = "ZoneMaterial";
				MaterialHelper.SetSurfaceType(material, MaterialHelper.SurfaceType.Transparent);
				material.SetColor("_BaseColor", Color);
				m_MaterialDictionary.Add(Color, material);
			}

			foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
			{
				// Every slot of the returned array is replaced and the array is assigned back,
				// because editing the returned array alone does not update the renderer.
				Material[] materials = renderer.materials;

				for (int i = 0; i < renderer.materials.Length; i++)
				{
					materials[i] = material;
				}

				renderer.materials = materials;
			}
		}

		protected virtual IEnumerator CreateVisual(System.Action<GameObject> setVisual)
		{
			GameObject visual = CreateCube();

			setVisual?.Invoke(visual);

			yield return null;
		}

		protected GameObject CreateCube()
		{
			// The local transform is reset, so mesh vertices and collider size are measured in the
			// parent's local space.
			GameObject cube = new GameObject("TriggerZoneVisual");
			cube.transform.SetParent(transform);
			cube.transform.localPosition = Vector3.zero;
			cube.transform.localRotation = Quaternion.identity;
			cube.transform.localScale = Vector3.one;

			BoxCollider boxCollider = cube.AddComponent<BoxCollider>();
			MeshFilter meshFilter = cube.AddComponent<MeshFilter>();

			if (HasRenderer)
			{
				MeshRenderer renderer = cube.AddComponent<MeshRenderer>();
				renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}

			// As a trigger, the collider reports entries instead of blocking movement.
			boxCollider.isTrigger = true;

			meshFilter.mesh = GenerateCubeMesh();

			SetColor(cube);

			return cube;
		}

		private void RegenerateCubeMesh()
		{
			MeshFilter meshFilter = m_Visual.GetComponent<MeshFilter>();

			// If the visual has no MeshFilter, the existing mesh is left as it is.
			if (meshFilter == null)
				return;

			meshFilter.mesh = GenerateCubeMesh();
		}

		/// <summary>
		/// Generate cube mesh
		/// </summary>
		private Mesh GenerateCubeMesh()
		{
			// These are half extents with negatives flipped. For example, a Width of -4 gives w =
			// -2, then 2, so the mesh spans -2 to 2.
			float w = m_Width / 2f;
			float h = m_Height / 2f;
			float d = m_Depth / 2f;

			if (m_Width < 0)
				w *= -1;

			if (m_Height < 0)
				h *= -1;

			if (m_Depth < 0)
				d *= -1;


			// Each face gets its own four corners rather than sharing eight, so every vertex can
			// carry its face's normal. Go by the coordinates, not the names.
			Vector3 bottomBackLeft = new Vector3(-w, h, -d);
			Vector3 bottomBackRight = new Vector3(w, h, -d);
			Vector3 topBackRight = new Vector3(w, -h, -d);
			Vector3 topBackLeft = new Vector3(-w, -h, -d);

			Vector3 bottomFrontLeft = new Vector3(-w, h, d);
			Vector3 topFrontLeft = new Vector3(-w, -h, d);
			Vector3 topFrontRight = new Vector3(w, -h, d);
			Vector3 bottomFrontRight = new Vector3(w, h, d);

			Vector3 bottomBackRight2 = new Vector3(w, h, -d);
			Vector3 bottomFrontRight2 = new Vector3(w, h, d);
			Vector3 topFrontRight2 = new Vector3(w, -h, d);
			Vector3 topBackRight2 = new Vector3(w, -h, -d);

			Vector3 bottomBackLeft2 = new Vector3(-w, h, d);
			Vector3 bottomFrontLeft2 = new Vector3(-w, h, -d);
			Vector3 topFrontLeft2 = new Vector3(-w, -h, -d);
			Vector3 topBackLeft2 = new Vector3(-w, -h, d);

			Vector3 bottomBackLeft3 = new Vector3(-w, h, d);
			Vector3 bottomFrontLeft3 = new Vector3(w, h, d);
			Vector3 bottomFrontRight3 = new Vector3(w, h, -d);
			Vector3 bottomBackRight3 = new Vector3(-w, h, -d);

			Vector3 bottomBackLeftt = new Vector3(-w, -h, d);
			Vector3 topBackLeft3 = new Vector3(-w, -h, -d);
			Vector3 topBackRight3 = new Vector3(w, -h, -d);
			Vector3 topBackRight4 = new Vector3(w, -h, d);

			Vector3[] vertices = new Vector3[]
			{
				bottomBackLeft,
				bottomBackRight,
				topBackRight,
				topBackLeft,

				bottomFrontLeft,
				topFrontLeft,
				topFrontRight,
				bottomFrontRight,

				bottomBackRight2,
				bottomFrontRight2,
				topFrontRight2,
				topBackRight2,

				bottomBackLeft2,
				bottomFrontLeft2,
				topFrontLeft2,
				topBackLeft2,

				bottomBackLeft3,
				bottomFrontLeft3,
				bottomFrontRight3,
				bottomBackRight3,

				bottomBackLeftt,
				topBackLeft3,
				topBackRight3,
				topBackRight4
			};

			// There are two triangles per face over consecutive groups of four vertices. For
			// example, 0,1,2 and 2,3,0 cover the quad made of vertices 0 to 3.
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

			// Normals follow the vertex groups in order: -z, +z, +x, -x, +y, -y, four vertices
			// each.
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

			Mesh mesh = new Mesh
			{
				vertices = vertices,
				triangles = triangles,
				normals = normals
			};

            return mesh;
		}

		private void ResizeCollider()
		{
			if (m_Visual == null)
				return;

			BoxCollider boxCollider = m_Visual.GetComponent<BoxCollider>();

			if (boxCollider == null)
				return;

            // The collider takes the signed sizes while the mesh uses their absolute values, so a
            // Width of -4 gives collider x = -4 against a mesh 4 wide.
            Vector3 size = new Vector3()
            {
                x = m_Width,
                y = m_Height,
                z = m_Depth,
            };

            boxCollider.size = size;
		}
	}
}
