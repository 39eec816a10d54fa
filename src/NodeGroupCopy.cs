/*
 * Wraps a list of NodeCopy records so it serializes as one JSON object under the key CopyNodes;
 * the list is kept as given.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


public class NodeGroupCopy
{
    [JsonProperty("CopyNodes")]
    private List<NodeCopy> m_NodeCopies;
    [JsonIgnore]
    public List<NodeCopy> NodeCopies
    {
        get { return m_NodeCopies; }
    }

    public NodeGroupCopy(List<NodeCopy> nodeCopies) { m_NodeCopies = nodeCopies; }
}
