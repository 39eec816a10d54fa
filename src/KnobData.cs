using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Content.Interaction;
using WorldBuilder.Core.Components;
using Newtonsoft.Json;

/// <summary>
/// Represents the KnobData Class, holds the knob implementation.
/// </summary>
public class KnobData : ValueInteractableData
{
    // Default Values
    [JsonProperty("MinAngle")]
    private float m_MinAngle = -90;
    /// <summary>
    /// JsonIgnore keeps the public read-only properties out of the JSON. Each angle is serialized
    /// once, from its private field under the given name.
    /// </summary>
    [JsonIgnore]
    public float MinAngle => m_MinAngle;
    [JsonProperty("MaxAngle")]
    private float m_MaxAngle = 90;
    [JsonIgnore]
    public float MaxAngle => m_MaxAngle;
    [JsonProperty("AngleIncrement")]
    private float m_AngleIncrement;
    [JsonIgnore]
    public float AngleIncrement => m_AngleIncrement;

    // Constants
    [JsonIgnore]
    private const string KNOB_GAME_OBJECT_NAME = "Knob";

    [JsonIgnore]
    private XRKnob m_XRKnob;

    /// <summary>
    /// Is ran when gameobject is enabled.
    /// </summary>
    private void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable keeps at most one listener at a time.
        // Before Init has created m_XRKnob, nothing is subscribed.
        if(m_XRKnob != null)
        {
            m_XRKnob.onValueChange.AddListener(OnValueChanged);
        }
    }

    /// <summary>
    /// Is ran when gameobject is disabled.
    /// </summary>
    private void OnDisable()
    {
        if(m_XRKnob != null)
        {
            m_XRKnob.onValueChange.RemoveListener(OnValueChanged);
        }
    }

    /// <summary>
    /// Initialization method call.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        // Setup UI
        name = KNOB_GAME_OBJECT_NAME;

        // Setup XR Core Componets
        m_XRKnob = this.AddOrGetComponent<XRKnob>();
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        // The value is re-applied after every range, increment or handle change here and below, so
        // the knob shows m_Value again.
        m_XRKnob.value = m_Value;
        // Mask with only the INTERACTABLE_LAYER bit set; for example, layer 3 gives 1 << 3 = 8.
        m_XRKnob.interactionLayers = 1 << INTERACTABLE_LAYER;

        // Default UI Colors
        m_DefaultModelColor = Color.red;
        SetModel();
    }

    /// <summary>
    /// Is ran after deserializing an object, restarting the component.
    /// </summary>
    public override void AfterDeserialization()
    {
        base.AfterDeserialization();
        // Unity cannot start a coroutine on an inactive object, so an inactive knob is not
        // restarted here.
        if(gameObject.activeSelf)
        {
            StartCoroutine(RestartKnobCoroutine());
        }
    }

    /// <summary>
    /// Method that changes the value of the knob to the passed float.
    /// </summary>
    /// <param name="value">The value to change.</param>
    public override void ChangeValue(float value)
    {
        base.ChangeValue(value);
        // Uses m_XRKnob directly, so this must not run before Init has created it.
        m_XRKnob.value = value;
    }

    /// <summary>
    /// Method that changes the MinAngle of the knob to the passed float.
    /// </summary>
    /// <param name="angle">The value to change.</param>
    public void ChangeMinAngle(float angle)
    {
        m_MinAngle = angle;
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        m_XRKnob.value = m_Value;
    }

    /// <summary>
    /// Method that changes the MaxAngle of the knob to the passed float.
    /// </summary>
    /// <param name="angle">The value to change.</param>
    public void ChangeMaxAngle(float angle)
    {
        m_MaxAngle = angle;
        m_XRKnob.SetRotationRange(m_MinAngle, m_MaxAngle);
        m_XRKnob.value = m_Value;
    }

    /// <summary>
    /// Method that changes the AngleIncrement of the knob to the passed float.
    /// </summary>
    /// <param name="angle">The value to change.</param>
    public void ChangeAngleIncrement(float angle)
    {
        m_AngleIncrement = angle;
        m_XRKnob.SetAngleIncrement(m_AngleIncrement);
        m_XRKnob.value = m_Value;
    }

    /// <summary>
    /// Change the object's guid to a new id.
    /// </summary>
    /// <param name="id">The new id for the object.</param>
    /// <param name="errorMessage">Passes out a string if an error occurs, returns null if there are no errors.</param>
    public override void ChangeObjectGuid(System.Guid id, out string errorMessage)
    {
        base.ChangeObjectGuid(id, out errorMessage);
        // m_Handle is read after the base call, so the knob gets whatever handle the base class
        // holds now.
        m_XRKnob.SetHandle(m_Handle);
    }

    /// <summary>
    /// Sets a model to the interactable component.
    /// </summary>
    /// <param name="modelAssetGuid">The model asset provider to load the 3d model. Leave null to use default model.</param>
    public override void SetModelAsset(System.Guid modelAssetGuid)
    {
        base.SetModelAsset(modelAssetGuid);
        m_XRKnob.SetHandle(m_Handle);
        m_XRKnob.value = m_Value;
        // The knob is grabbed by the colliders under the loaded model. A model without colliders
        // gives an empty array.
        Collider[] colliders = m_Visuals.GetComponentsInChildren<Collider>();
        m_XRKnob.SetColliders(colliders);
    }

    /// <summary>
    /// Generates and sets the default model for this object. SetModelAsset must be called after to set model.
    /// </summary>
    public override void SetDefaultModel()
    {
        base.SetDefaultModel();
        m_MeshFilter.sharedMesh = GenerateHandle();
        BoxCollider collider = m_Handle.gameObject.AddComponent<BoxCollider>();
        Collider[] colliders = new Collider[] { collider };
        m_XRKnob.SetColliders(colliders);

        m_XRKnob.SetHandle(m_Visuals);
        m_XRKnob.value = m_Value;
    }

    /// <summary>
    /// Tries to set the location object attached to this object.
    /// </summary>
    /// <param name="objectGuid">Guid of target object.</param>
    protected override string TrySetLocationObjectAsHandle(string objectGuid, bool setPosToObjectPos = false)
    {
        // Handle and value are re-applied even when the base returns an error message. That
        // message is passed on unchanged.
        string errorMessage = base.TrySetLocationObjectAsHandle(objectGuid, setPosToObjectPos);
        m_XRKnob.SetHandle(m_Handle);
        m_XRKnob.value = m_Value;
        return errorMessage;
    }

    /// <summary>
    /// Sets this object's position to the object in location's position.
    /// </summary>
    /// <param name="objectInLocation">The object in location.</param>
    protected override void SetPositionToObjectPosition(ObjectIdentifierData objectInLocation)
    {
        // Only position is copied; rotation and scale stay as they are.
        transform.position = objectInLocation.transform.position;
    }

    /// <summary>
    /// Generates handle mesh when no model is assigned.
    /// </summary>
    /// <returns>Handle mesh.</returns>
    private Mesh GenerateHandle()
    {
        // One mesh built from two boxes, using submesh 0 of each: a 0.25 × 0.1 × 0.25 base and a
        // 0.1 cube moved 0.15 along z.
        Mesh mesh = new Mesh();

        var knobMesh = GenerateCubeMesh(0.25f, 0.1f, 0.25f);
        var handleMesh = GenerateCubeMesh(0.1f, 0.1f, 0.1f);

        var combinedVertices = new List<Vector3>();
        var combinedNormals = new List<Vector3>();
        var combinedTriangles = new List<int>();

        var triangles = knobMesh.GetIndices(0);

        // Add knob mesh data
        combinedVertices.AddRange(knobMesh.vertices);
        combinedNormals.AddRange(knobMesh.normals);
        combinedTriangles.AddRange(triangles);

        // Add handle mesh data with vertex offset
        for(int i = 0; i < handleMesh.vertices.Length; i++)
        {
            var v = handleMesh.vertices[i];
            v.z += .15f;
            combinedVertices.Add(v);
        }

        combinedNormals.AddRange(handleMesh.normals);

        foreach(int triIndex in handleMesh.GetIndices(0))
        {
            // The fixed offset 24 must equal knobMesh.vertices.Length, because the handle's
            // vertices follow the base's. Any other count makes the handle triangles index the
            // wrong vertices.
            combinedTriangles.Add(triIndex + 24);
        }

        mesh.vertices = combinedVertices.ToArray();
        mesh.normals = combinedNormals.ToArray();
        mesh.triangles = combinedTriangles.ToArray();

        return mesh;
    }

    /// <summary>
    /// Is called to restart knob, for now it disables then enables since there is no other way to restart it.
    /// </summary>
    private IEnumerator RestartKnobCoroutine()
    {
        // Disabling, then re-enabling after one frame, makes the knob run its disable and enable
        // handling again. yield return null waits exactly one frame.
        m_XRKnob.enabled = false;
        yield return null;
        m_XRKnob.enabled = true;
    }
}
