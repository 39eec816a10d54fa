/*
 * Holds a serializable record of one node: its runtime type, class GUID, position, original
 * instance GUID, the GUIDs of its outputs with the references they held, and its extra data
 * string. Newtonsoft writes only the private fields marked JsonProperty, under the listed keys.
 * The public getters are JsonIgnore so nothing is written twice. NewNode and IsInvalid are never
 * serialized and are filled in afterwards through their setters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Nodes;


public class NodeCopy
{
    [JsonProperty("Type")]
    private Type m_Type;
    [JsonIgnore]
    public Type Type
    {
        get { return m_Type; }
    }

    [JsonProperty("ClassGuid")]
    private Guid m_ClassGuid;
    [JsonIgnore]
    public Guid ClassGuid
    {
        get { return m_ClassGuid; }
    }

    /// <summary>
    /// Position is kept as two floats and rebuilt into a new Vector2 on each read.
    /// </summary>
    [JsonProperty("PositionX")]
    private float m_PositionX;
    [JsonProperty("PositionY")]
    private float m_PositionY;
    [JsonIgnore]
    public Vector2 Position
    {
        get { return new Vector2(m_PositionX, m_PositionY); }
    }

    [JsonProperty("OriginalInstanceId")]
    private Guid m_OriginalInstanceGuid;
    [JsonIgnore]
    public Guid OriginalInstanceGuid
    {
        get { return m_OriginalInstanceGuid; }
    }

    [JsonProperty("OriginalOutputGuids")]
    private List<Guid> m_OriginalOutputGuids;
    [JsonIgnore]
    public List<Guid> OriginalOutputGuids
    {
        get { return m_OriginalOutputGuids; }
    }

    [JsonProperty("OriginalOutputReferences")]
    private List<Guid> m_OriginalOutputReferences;
    [JsonIgnore]
    public List<Guid> OriginalOutputReferences
    {
        get { return m_OriginalOutputReferences; }
    }

    [JsonIgnore]
    private NodeBase m_NewNode;
    [JsonIgnore]
    public NodeBase NewNode
    {
        get { return m_NewNode; }
    }

    [JsonIgnore]
    private bool m_IsInvalid;
    [JsonIgnore]
    public bool IsInvalid
    {
        get { return m_IsInvalid; }
    }

    [JsonProperty("ExtraString")]
    private string m_ExtraString;
    [JsonIgnore]
    public string ExtraString
    {
        get { return m_ExtraString; }
    }

    public NodeCopy(
        Type type,
        Guid classGuid,
        Vector2 position,
        Guid originalInstanceGuid,
        List<Guid> originalOutputGuids,
        List<Guid> originalOutputReferences,
        string extraString
    )
    {
        m_Type = type;
        m_ClassGuid = classGuid;
        m_PositionX = position.x;
        m_PositionY = position.y;
        m_OriginalInstanceGuid = originalInstanceGuid;
        // The lists are stored as given, not copied, so later changes made through the caller's
        // references show through here.
        m_OriginalOutputGuids = originalOutputGuids;
        m_OriginalOutputReferences = originalOutputReferences;
        m_ExtraString = extraString;
    }

    public void SetNewNode(NodeBase newNode)
    {
        m_NewNode = newNode;
    }

    public void SetIsInvalid(bool isInvalid)
    {
        m_IsInvalid = isInvalid;
    }
}
