/*
 * Holds the JSON form of a node graph and turns it back into a live NodeTree. A file is parsed by
 * LoadFromJsonString. BuildTree then adds its comments, asks the tree's NodeFactory to create one
 * node per NodeFileEntry (passing this NodeFile along with each entry), and destroys nodes that
 * come out invalid. Output values are kept apart from the entries, in per-type dictionaries keyed
 * by output guid and filled lazily by SaveOutputValue. SaveInputs and SaveOutputs write a node's
 * link records into its entry. The nested Vector*Short classes are plain float holders that
 * convert implicitly to and from Unity vector and color types.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;

namespace Worldbuilder.Nodes.FileIO
{
    [Serializable]
    public class NodeFile
    {
        /// <summary>
        /// Plain x/y pair used in place of Vector2 in saved data; the implicit operators let code
        /// assign a Vector2 to it and read it back as one, as SaveOutputValue does.
        /// </summary>
        [Serializable]
        public class Vector2Short
        {
            public float x;
            public float y;

            public Vector2Short(float x, float y)
            {
                this.x = x;
                this.y = y;
            }

            // implicit conversions
            public static implicit operator Vector2(Vector2Short shortV2) //Vector2Short -> Vector2
            {
                return new Vector2(shortV2.x, shortV2.y);
            }

            public static implicit operator Vector2Short(Vector2 v2) // Vector2 -> Vector2Short
            {
                return new Vector2Short(v2.x, v2.y);
            }
        }

        [Serializable]
        public class Vector3Short
        {
            public float x;
            public float y;
            public float z;

            public Vector3Short(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            // implicit conversions
            public static implicit operator Vector3(Vector3Short shortV3) //Vector3Short -> Vector3
            {
                return new Vector3(shortV3.x, shortV3.y, shortV3.z);
            }

            public static implicit operator Vector3Short(Vector3 v3) // Vector3 -> Vector3Short
            {
                return new Vector3Short(v3.x, v3.y, v3.z);
            }
        }

        /// <summary>
        /// Also serves colors: the Color conversions map r, g, b, a onto x, y, z, w, so Color and
        /// Vector4 values share one storage shape.
        /// </summary>
        [Serializable]
        public class Vector4Short
        {
            public float x;
            public float y;
            public float z;
            public float w;

            public Vector4Short(float x, float y, float z, float w)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.w = w;
            }

            // implicit conversions
            public static implicit operator Vector4(Vector4Short shortV4) //Vector4Short -> Vector4
            {
                return new Vector4(shortV4.x, shortV4.y, shortV4.z, shortV4.w);
            }

            public static implicit operator Vector4Short(Vector4 v4) // Vector4 -> Vector4Short
            {
                return new Vector4Short(v4.x, v4.y, v4.z, v4.w);
            }

            // implicit conversions
            public static implicit operator Color(Vector4Short shortV4) //Vector4Short -> Color
            {
                return new Color(shortV4.x, shortV4.y, shortV4.z, shortV4.w);
            }

            public static implicit operator Vector4Short(Color c) // Color -> Vector4Short
            {
                return new Vector4Short(c.r, c.g, c.b, c.a);
            }
        }

        public List<Comment> Comments = new List<Comment>();

        public List<NodeFileEntry> NodeFileEntries = new List<NodeFileEntry>();

        /// <summary>
        /// Position of each node, keyed by node guid.
        /// </summary>
        public Dictionary<Guid, Vector2Short> NodePosition = new Dictionary<Guid, Vector2Short>();

        /// <summary>
        /// These value dictionaries are keyed by output guid. Each stays null until SaveOutputValue
        /// stores the first value of its type, and also when the JSON lacks it, so readers must
        /// check for null.
        /// </summary>
        public Dictionary<Guid, string> StringList;
        public Dictionary<Guid, int> IntList;
        public Dictionary<Guid, float> FloatList;
        public Dictionary<Guid, Vector2Short> Vector2List;
        public Dictionary<Guid, Vector3Short> Vector3List;
        public Dictionary<Guid, Vector4Short> Vector4List;
        public Dictionary<Guid, bool> BoolList;
        public Dictionary<Guid, Guid> GameObjectReferenceList;

        /// <summary>
        /// Deserializes with Json.NET. Fields missing from the JSON keep their initializers, so the
        /// comment, entry and position collections start empty but the value dictionaries stay
        /// null.
        /// </summary>
        public static NodeFile LoadFromJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<NodeFile>(jsonString);
        }

        public void BuildTree(NodeTree nodeTree, IReferenceProvider referenceProvider)
        {
            // Comments are appended, not replaced, so loading into a tree that already has
            // comments keeps them.
            nodeTree.Comments.AddRange(Comments);
            var invalidNodeList = new List<NodeBase>();
            foreach (var nodeFileEntry in NodeFileEntries)
            {
                var node = nodeTree.NodeFactory.CreateNode(nodeTree, referenceProvider, this, nodeFileEntry);

                // A null node is logged and skipped without going on the invalid list, so the rest
                // of the file still loads.
                if (node == null)
                {
                    Debug.LogError($"Couldn't create node  with guid = {nodeFileEntry.Identity} during building of tree");
                    continue;
                }

                if (!node.IsValid)
                {
                    Debug.LogWarning($"Found invalid node while building Tree, guid = {nodeFileEntry.Identity} ");
                    invalidNodeList.Add(node);
                }
            }

            // Destruction waits until every entry has been processed, so each node is created
            // before any invalid one is destroyed.
            foreach (var nodeBase in invalidNodeList)
            {
                nodeBase.DestroyNode();
            }
        }

        /// <summary>
        /// Writes one link record per output into the node's entry and stores each output's current
        /// value through SaveOutputValue.
        /// </summary>
        void SaveOutputs(NodeBase node, NodeFileEntry nodeFileEntry)
        {
            foreach (OutputBase output in node.Outputs)
            {
                var outputFileEntry = new OutputFileEntry
                {
                    Identity = output.OutputGuid,
                    ConnectionGuid = output.InputReference,
                    Type = output.Type
                };

                SaveOutputValue(output);
                nodeFileEntry.Outputs.Add(outputFileEntry);
            }
        }

        /// <summary>
        /// Stores one output's current value in the dictionary for its type, keyed by OutputGuid.
        /// Dictionary.Add throws if the same output guid is saved twice into one NodeFile. A type
        /// not listed in the switch stores nothing.
        /// </summary>
        void SaveOutputValue(OutputBase output)
        {
            // ExportOutput can't be saved
            if (output as ExportOutput != null)
                return;

            switch (output.Type)
            {
                case NodeFactory.VarType.Bool:
                    BoolList ??= new Dictionary<Guid, bool>();

                    BoolList.Add(output.OutputGuid, ((BoolOutput) output).BoolValue);
                    break;
                case NodeFactory.VarType.Int:
                    IntList ??= new Dictionary<Guid, int>();

                    IntList.Add(output.OutputGuid, ((IntOutput) output).IntValue);
                    break;
                case NodeFactory.VarType.Float:
                    FloatList ??= new Dictionary<Guid, float>();

                    FloatList.Add(output.OutputGuid, ((FloatOutput) output).FloatValue);
                    break;
                case NodeFactory.VarType.Vector2:
                    Vector2List ??= new Dictionary<Guid, Vector2Short>();

                    Vector2List.Add(output.OutputGuid, ((Vector2Output) output).Vector2Value);
                    break;
                case NodeFactory.VarType.Vector3:
                    Vector3List ??= new Dictionary<Guid, Vector3Short>();

                    Vector3List.Add(output.OutputGuid, ((Vector3Output) output).Vector3Value);
                    break;
                case NodeFactory.VarType.Vector4:
                    Vector4List ??= new Dictionary<Guid, Vector4Short>();

                    Vector4List.Add(output.OutputGuid, ((Vector4Output) output).Vector4Value);
                    break;
                // A Color goes into Vector4List through the Color conversion, so Color and Vector4
                // outputs share that dictionary. Only the Type in the output's link record tells
                // them apart.
                case NodeFactory.VarType.Color:
                    Vector4List ??= new Dictionary<Guid, Vector4Short>();

                    Vector4List.Add(output.OutputGuid, ((ColorOutput) output).GetColorValue);
                    break;
                case NodeFactory.VarType.String:
                    StringList ??= new Dictionary<Guid, string>();

                    StringList.Add(output.OutputGuid, ((StringOutput) output).StringValue);
                    break;
                // Only a Guid is kept for a GameObject output, not the object itself.
                case NodeFactory.VarType.GameObject:
                    GameObjectReferenceList ??= new Dictionary<Guid, Guid>();

                    GameObjectReferenceList.Add(output.OutputGuid, ((GameObjectOutput) output).GameObjectValue);
                    break;
            }
        }

        /// <summary>
        /// Records each input's guid, the output guid it connects to and its type; unlike outputs,
        /// no input value is stored.
        /// </summary>
        static void SaveInputs(NodeBase node, NodeFileEntry nodeFileEntry)
        {
            foreach (InputBase input in node.Inputs)
            {
                var inputFileEntry = new InputFileEntry
                {
                    Identity = input.InputGuid,
                    ConnectionGuid = input.OutputReference,
                    Type = input.Type
                };
                nodeFileEntry.Inputs.Add(inputFileEntry);
            }
        }
    }
}
