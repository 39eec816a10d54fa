/*
 * Holds one node graph: its nodes keyed by instance guid, its comments, and typed global
 * variables. Socket lookup is flattened into two tables of inputs and outputs keyed by socket id.
 * CompileIO rebuilds those tables from every node, so FindInput, FindOutput and
 * IsConnectionLooping only see sockets that existed at the last compile. The tree also maps value
 * types to display colors. It holds the reference provider and node factory it was given, which
 * nodes reach through it.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class NodeTree
    {
        /// <summary>
        /// A global variable whose type is fixed by its first value. Reads or writes that use
        /// another type get the default back or are ignored.
        /// </summary>
        public class VariableEntry
        {
            public Action<VariableEntry> onValueChanged;
            public Type varType;
            object value;

            public VariableEntry(object initialValue)
            {
                // initialValue must be non-null, because GetType is called on it. Its runtime type
                // becomes the only type the entry accepts.
                varType = initialValue.GetType();
                value = initialValue;
            }

            /// <summary>
            /// The type must match exactly. For example, an entry created with 3 (an int) returns
            /// 0f for GetValueOrDefault&lt;float&gt;(0f), and it does not match a request for
            /// object either.
            /// </summary>
            public T GetValueOrDefault<T>(T defaultValue)
            {
                if (typeof(T) != varType)
                    return defaultValue;
                
                return (T)value;
            }

            /// <summary>
            /// A write of another type is dropped without notice. onValueChanged fires only when
            /// Equals reports a real change, so setting 5 over 5 does nothing.
            /// </summary>
            public void SetValue<T>(T newValue)
            {
                if (typeof(T) != varType)
                    return;

                if (!value.Equals(newValue))
                {
                    value = newValue;
                    onValueChanged?.Invoke(this);
                }
            }

        }


        public const string INVALID_GUID_STRING = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Used across the nodes to mean an unconnected socket reference or an absent id.
        /// </summary>
        public static Guid INVALID_GUID = new Guid(INVALID_GUID_STRING);


        List<Comment> m_Comments = new List<Comment>();
        Dictionary<Guid, NodeBase> m_NodeList = new Dictionary<Guid, NodeBase>();
        /// <summary>
        /// Keyed by socket id and filled only by CompileIO.
        /// </summary>
        Dictionary<Guid, InputBase> m_Inputs = new Dictionary<Guid, InputBase>();
        Dictionary<Guid, OutputBase> m_Outputs = new Dictionary<Guid, OutputBase>();
        Dictionary<Guid, VariableEntry> m_GlobalVariables = new Dictionary<Guid, VariableEntry>();

        public List<Comment> Comments => m_Comments;
        public Dictionary<Guid, NodeBase> NodeList => m_NodeList;
        public Dictionary<Guid, InputBase> Inputs => m_Inputs;
        public Dictionary<Guid, OutputBase> Outputs => m_Outputs;

        WorldBuilder.Plugins.IReferenceProvider m_ReferenceProvider = null;

        public NodeFactory NodeFactory => m_NodeFactory;

        public Dictionary<Guid, VariableEntry> GlobalVariables => m_GlobalVariables;

        NodeFactory m_NodeFactory;

        public LogicRunner LogicRunner { get; set; }
        public Guid CurrentGroupGuid { get; set; }

        public IReferenceProvider ReferenceProvider => m_ReferenceProvider;

        public NodeTree(WorldBuilder.Plugins.IReferenceProvider refProvider, NodeFactory nodeFactory)
        {
            m_ReferenceProvider = refProvider;
            m_NodeFactory = nodeFactory;
        }

        /// <summary>
        /// The tables are cleared first so that sockets of removed nodes don't survive a recompile.
        /// </summary>
        public void CompileIO()
        {
            m_Inputs.Clear();
            m_Outputs.Clear();

            foreach (var kvp in m_NodeList)
                kvp.Value.CompileIO(m_Inputs, m_Outputs);
        }

        /// <summary>
        /// Several types share a fixed color: the three vector types are magenta and both image
        /// types are black. Some types come from UI style classes. Any type not listed falls
        /// through to white.
        /// </summary>
        public static Color VarTypeColor(NodeFactory.VarType type)
        {
            switch (type)
            {
                case NodeFactory.VarType.Flow:
                    return UnityEngine.Color.white;
                case NodeFactory.VarType.String:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--string-color");
                case NodeFactory.VarType.Bool:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--bool-color");
                case NodeFactory.VarType.Vector2:
                case NodeFactory.VarType.Vector3:
                case NodeFactory.VarType.Vector4:
                    return UnityEngine.Color.magenta;
                case NodeFactory.VarType.Float:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--float-color");
                case NodeFactory.VarType.Int:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--int-color");
                case NodeFactory.VarType.GameObject:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--object-color");
                case NodeFactory.VarType.Model:
                    return UnityEngine.Color.cyan;
                case NodeFactory.VarType.Image360:
                case NodeFactory.VarType.Image2D:
                    return UnityEngine.Color.black;
                case NodeFactory.VarType.TaskDescription:
                    return UnityEngine.Color.gray;
            }

            return UnityEngine.Color.white;
        }

        public InputBase FindInput(Guid inputId)
        {
            if (m_Inputs.TryGetValue(inputId, out InputBase input))
                return input;

            return null;
        }

        public OutputBase FindOutput(Guid outputGuid)
        {
            if (m_Outputs.TryGetValue(outputGuid, out OutputBase output))
                return output;

            return null;
        }

        public NodeBase FindNode(Guid nodeGuid)
        {
            if (m_NodeList.TryGetValue(nodeGuid, out NodeBase node))
                return node;

            return null;
        }

        /// <summary>
        /// A null node is ignored. Dictionary.Add throws if the same instance guid is added twice.
        /// </summary>
        public void AddNode(NodeBase node)
        {
            if (node == null)
                return;

            m_NodeList.Add(node.NodeInstanceGuid, node);
        }

        public void AddComment(Comment comment)
        {
            if (comment == null)
                return;

            m_Comments.Add(comment);
        }

        /// <summary>
        /// Follows a flow output to the input it links to, then to that input's owner node, and
        /// recurses over every output of that node. It reports a loop when the node it reaches is
        /// firstNodeGuid. For example, with A linked to B and B linked back to A, a check from A's
        /// flow output reaches B, whose outputs belong to B. It then follows B's flow output back
        /// to A, whose outputs belong to A, and returns true.
        /// </summary>
        public bool IsConnectionLooping(Guid firstNodeGuid, OutputBase output)
        {
            // Check types
            if (output.InputReference == INVALID_GUID)
                return false;

            if (output.Type != NodeFactory.VarType.Flow)
                return false; // this is only for flow for now.

            // Depends on CompileIO having registered the linked input.
            InputBase input = FindInput(output.InputReference);

            NodeBase ownerNode = FindNode(input.OwnerGuid);

            foreach (OutputBase nodeOutput in ownerNode.Outputs)
            {
                if (nodeOutput.OwnerGuid == firstNodeGuid)
                    return true;

                if (IsConnectionLooping(firstNodeGuid, nodeOutput))
                    return true;
            }

            return false;
        }


    }
}
