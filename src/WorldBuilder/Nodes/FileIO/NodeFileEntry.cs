using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Nodes;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

namespace Worldbuilder.Nodes.FileIO
{
    /// <summary>
    /// One node in the file. Inputs and Outputs start empty so saving can add to them without null
    /// checks.
    /// </summary>
    [Serializable]
    public class NodeFileEntry
    {
        // The node guid
        public Guid Identity;

        // Identify the node type
        public Guid ClassGuid;

        // Group of node
        public Guid GroupGuid;

        public Guid ExtraDataStringId;
        public string Title;
        public NodeBase.VarMode VarMode;

        // List of inputs of the node.
        public List<InputFileEntry> Inputs = new List<InputFileEntry>();

        // List of outputs of the node
        public List<OutputFileEntry> Outputs = new List<OutputFileEntry>();
        
    }
}
