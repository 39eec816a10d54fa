/*
 * Shared base for graph nodes: it owns each node's input and output connectors, its variable-mode
 * flags, its title and UI handles, and the code that wires, unwires and runs connectors through
 * the owning NodeTree. Subclasses either build their connectors themselves or pass lists of
 * VarType to the second constructor, which calls AddInputs, AddOutputs and then the MakeIO hook.
 * Links are stored as GUID pairs, an input's OutputReference and an output's InputReference, with
 * NodeTree.INVALID_GUID meaning unconnected. Execution follows Flow connectors: the input linked
 * to a flow output is looked up and its run action executed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public abstract class NodeBase : INodeBase
    {

        /// <summary>
        /// Bit flags: editable is 2, setter 4 and getter 8. The combined values add higher bits:
        /// exportInput is 28 (setter, getter and 16), exportOutput is 44 (setter, getter and 32)
        /// and literal is 10 (getter and editable). So for literal, IsGetter and IsEditable are
        /// true and IsSetter is false.
        /// </summary>
        [Flags]
        public enum VarMode
        {
            notAVariable   = 0x00000,
            editable       = 0x00002,
            setter         = 0x00004,
            getter         = 0x00008,

            exportInput    = 0b00000000011100,
            exportOutput   = 0b00000000101100,
            literal        = 0b00000000001010,
            
        };
        /// <summary>
        /// The base constructors read this to set Title before the subclass constructor body runs,
        /// so overrides must not depend on values assigned in that body. The nodes here return
        /// static strings.
        /// </summary>
        public abstract Guid NodeClassGuid { get; }
        public abstract string NodeClassName { get; }

        public const string SYMBOL_FLOW = "connector_symbol_flow";
        public const string SYMBOL_CIRCLE = "connector_symbol_circle";
        public const string SYMBOL_CIRCLE_FILLED = "connector_symbol_filled_circle";

        public const string CLASS_NODE = "node";
        public const string CLASS_TITLE = "node-title-text-field";
        public const string TITLE_NAME = "Title";
        public const string TITLE_TEXT = "Titletext";
        public const string CLASS_CONTENT_BOX = "contentbox";
        public const string CLASS_INPUTS = "inputs";
        public const string CLASS_CENTER = "center";
        public const string CLASS_OUTPUTS = "outputs";
        public const string CLASS_INPUTCONNECTOR = "inputconnector";
        public const string CLASS_INPUTCONNECTOR_LABEL = "inputconnector_label";
        public const string CLASS_INPUTCONNECTOR_SYMBOL = "inputconnector_symbol";
        public const string CLASS_NODE_SELECTED = "node_selected";
                       
        // Interface impl
        
        public Guid GroupGuid { get; set; } 
        /// <summary>
        /// Key under which RemoveNode finds the node in NodeTree.NodeList. It is also the owner
        /// GUID handed to every connector that AddInputs and AddOutputs create.
        /// </summary>
        public Guid NodeInstanceGuid { get; protected set; }
        public string Description { get => m_Description; }
        public List<InputBase> Inputs { get; protected set; }
        public List<OutputBase> Outputs { get; protected set; }
        public bool IsValid { get => m_IsValid; }
        /// <summary>
        /// Tested bit by bit through IsSetter, IsGetter and IsEditable. AddOutputs reads the
        /// editable bit when it creates value outputs, so the mode must be set before AddOutputs
        /// runs, as the second constructor does.
        /// </summary>
        public VarMode VariableMode { get; set; }

        public bool IsSetter
        {
            // A mask test rather than equality, so combined modes count too: exportInput (28) has
            // bit 4 set and reports true.
            get => (VariableMode & VarMode.setter) == VarMode.setter;
        }
        public bool IsGetter
        {
            get => (VariableMode & VarMode.getter) == VarMode.getter;
        }
        public bool IsEditable
        {
            get => (VariableMode & VarMode.editable) == VarMode.editable;
        }

        /// <summary>
        /// Starts true; the base Validate only returns it.
        /// </summary>
        protected bool m_IsValid = true;
        protected string m_Description;
        protected bool m_Selected;
        private NodeTree m_NodeTree;

        /// <summary>
        /// UI handles: RemoveNode detaches m_NodeBox when it is set, and Title changes are pushed
        /// to m_TitleTextField.
        /// </summary>
        protected VisualElement m_NodeBox;
        protected TextField m_TitleTextField;
        protected VisualElement m_ContentBox;
        protected VisualElement m_InputBox;
        protected VisualElement m_OutputBox;
        protected VisualElement m_TitleInputField;

        protected string m_Title;
        public NodeTree NodeTree { get => m_NodeTree; }
        public string Title
        {
            get { return m_Title; }
            // Before the UI is built the text field is null and the value is only stored; once the
            // field exists, its label is kept in step.
            set
            {
                m_Title = value;
                if (m_TitleTextField != null)
                {
                    m_TitleTextField.label = value;
                }
            }
        }
        
      
        /// <summary>
        /// Builds an empty node and leaves connectors to the subclass. GroupGuid starts as
        /// INVALID_GUID, not the tree's current group.
        /// </summary>
        public NodeBase(NodeTree nodeTree, Guid nodeInstanceGuid)
        {
            m_NodeTree = nodeTree;
            NodeInstanceGuid = nodeInstanceGuid;
            Inputs = new List<InputBase>();
            Outputs = new List<OutputBase>();
            Title = NodeClassName;
            GroupGuid = NodeTree.INVALID_GUID;
        }
        public NodeBase(NodeTree nodeTree, Guid nodeInstanceGuid, NodeFileEntry nodeFileEntry, List<NodeFactory.VarType> inputTypes, List<NodeFactory.VarType> outputTypes, VarMode varMode = VarMode.notAVariable)
        {
            m_NodeTree = nodeTree;
            NodeInstanceGuid = nodeInstanceGuid;
            Inputs = new List<InputBase>();
            Outputs = new List<OutputBase>();
            Title = NodeClassName;
            VariableMode = varMode;
            // A saved entry is reused only if it exists and its connector counts match the
            // requested types; an empty type list skips that count check. Example: two input types
            // against an entry with three stored inputs gives newNode true, so fresh GUIDs are
            // made, stored links are dropped and the node joins nodeTree.CurrentGroupGuid.
            bool newNode = (nodeFileEntry == null ||
                (inputTypes.Count > 0 && (nodeFileEntry.Inputs.Count != inputTypes.Count)) ||
                (outputTypes.Count > 0 && (nodeFileEntry.Outputs.Count != outputTypes.Count)));

            GroupGuid = newNode ? nodeTree.CurrentGroupGuid : nodeFileEntry.GroupGuid;

            // Inputs, then outputs, then MakeIO. MakeIO is virtual and runs here, before the
            // subclass constructor body, so fields that body assigns are not yet set.
            AddInputs(inputTypes, newNode, nodeFileEntry);
            AddOutputs(outputTypes, newNode, nodeFileEntry);
            MakeIO(nodeFileEntry);
        }


        /// <summary>
        /// Appends one connector per type in order, so index i lines up with
        /// nodeFileEntry.Inputs[i] when loading, and displayNames, if given, needs at least as many
        /// entries as inputTypes. Flow inputs get the flow symbol and all other types the circle.
        /// Each input's accepted types come from SetInputCompatibleTypes.
        /// </summary>
        public void AddInputs(List<NodeFactory.VarType> inputTypes, bool isNewNode, NodeFileEntry nodeFileEntry, List<string> displayNames = null)
        {
            for (int i = 0; i < inputTypes.Count; i++)
            {
                InputBase inputBase = new InputBase(NodeTree,
                    NodeInstanceGuid,
                    isNewNode ? Guid.NewGuid() : nodeFileEntry.Inputs[i].Identity,
                    displayNames != null ? displayNames[i] : "",
                    inputTypes[i],
                    inputTypes[i] == NodeFactory.VarType.Flow ? SYMBOL_FLOW : SYMBOL_CIRCLE);
                
                // A loaded input keeps its stored link to an output; a new one starts unconnected.
                inputBase.OutputReference = isNewNode ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[i].ConnectionGuid;
                SetInputCompatibleTypes(inputBase, inputTypes[i]);
                Inputs.Add(inputBase);
            }
        }

        /// <summary>
        /// Picks a concrete output class for each type, with index i mapping to
        /// nodeFileEntry.Outputs[i] when loading. Bool, Float, Int, String and the vector outputs
        /// receive the editable bit of VariableMode. Color, GameObject and TaskDescription outputs
        /// are built without it.
        /// </summary>
        public void AddOutputs(List<NodeFactory.VarType> outputTypes, bool isNewNode, NodeFileEntry nodeFileEntry, List<string> displayNames = null)
        {
            for (var i = 0; i < outputTypes.Count; i++)
            {
                OutputBase outputBase = null;
                switch (outputTypes[i])
                {
                    case NodeFactory.VarType.Flow:
                        outputBase = new OutputBase(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            displayNames != null ? displayNames[i] : "",
                            NodeFactory.VarType.Flow,
                            SYMBOL_FLOW);
                        break;
                    case NodeFactory.VarType.Bool:
                        outputBase = new BoolOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Color:
                        outputBase = new ColorOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Float:
                        outputBase = new FloatOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.GameObject:
                        outputBase = new GameObjectOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Int:
                        outputBase = new IntOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.String:
                        outputBase = new StringOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.TaskDescription:
                        outputBase = new TaskDescriptionOutput(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Vector2:
                        outputBase = new Vector2Output(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Vector3:
                        outputBase = new Vector3Output(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    case NodeFactory.VarType.Vector4:
                        outputBase = new Vector4Output(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            null,
                            (VariableMode & VarMode.editable) == VarMode.editable,
                            displayNames != null ? displayNames[i] : "");
                        break;
                    // Types without a dedicated class fall back to a plain OutputBase drawn with
                    // the circle symbol.
                    default:
                        outputBase = new OutputBase(NodeTree,
                            NodeInstanceGuid,
                            isNewNode ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity,
                            displayNames != null ? displayNames[i] : "",
                            outputTypes[i],
                            SYMBOL_CIRCLE);
                        break;
                }

                if (outputBase != null)
                {
                    // Same rule as for inputs: a loaded output keeps the input it linked to, and a
                    // new one starts unconnected.
                    outputBase.InputReference = isNewNode ? NodeTree.INVALID_GUID : nodeFileEntry.Outputs[i].ConnectionGuid;
                    Outputs.Add(outputBase);
                }
            }
        }
        /// <summary>
        /// Empty hook, called last by the second constructor with the same entry, which can be
        /// null, so overrides must handle a null nodeFileEntry.
        /// </summary>
        protected virtual void MakeIO(NodeFileEntry nodeFileEntry)
        {

        }
        /// <summary>
        /// Adds this node's connectors to the given maps, keyed by their GUIDs. Dictionary.Add
        /// throws on a key already present, so a connector can go into a given pair of maps only
        /// once.
        /// </summary>
        public void CompileIO(Dictionary<Guid, InputBase> inputList, Dictionary<Guid, OutputBase> outputList)
        {
            foreach (InputBase input in Inputs)
            {
                inputList.Add(input.InputGuid, input);
            }


            foreach (OutputBase output in Outputs)
            {
                outputList.Add(output.OutputGuid, output);
            }
        }
        /// <summary>
        /// Returns m_IsValid, which the base class never changes.
        /// </summary>
        public virtual bool Validate()
        {
            // do nothing here.
            return m_IsValid;
        }
        /// <summary>
        /// Detaches the UI box if one was built and drops the node from NodeTree.NodeList. A node
        /// already missing from the list is left as is.
        /// </summary>
        protected void RemoveNode()
        {
            if (m_NodeBox != null)
            {
                m_NodeBox.RemoveFromHierarchy();
            }

            var nodes = NodeTree.NodeList;
            if (nodes.ContainsKey(NodeInstanceGuid))
            {
                nodes.Remove(NodeInstanceGuid);
            }
        }

        /// <summary>
        /// Clears links from both sides, removes this node's connectors from the tree's collections
        /// and then removes the node itself.
        /// </summary>
        public virtual void DestroyNode()
        {
            // Process to remove the node

            // 1. Remove the connection link to the inputs
            DisconnectInputs();

            // 2. Remove the connection link to the outputs
            DisconnectOutputs();

            // 3. Remove from the dictionaries in the main script

            RemoveNode();
        }

        /// <summary>
        /// For each linked input, resets the peer output's InputReference so it no longer points at
        /// this node; the input's own OutputReference is left unchanged. Every input, linked or
        /// not, is then removed from NodeTree.Inputs by its GUID.
        /// </summary>
        protected void DisconnectInputs()
        {
            foreach (InputBase input in Inputs)
            {
                if (input.OutputReference != NodeTree.INVALID_GUID)
                {

                    OutputBase output = NodeTree.FindOutput(input.OutputReference);
                    if (output != null)
                    {
                        output.InputReference = NodeTree.INVALID_GUID;
                    }
                }

                NodeTree.Inputs.Remove(input.InputGuid);
            }
        }

        /// <summary>
        /// Mirror of DisconnectInputs: it clears the OutputReference of the input each output links
        /// to, then removes every output from NodeTree.Outputs.
        /// </summary>
        protected void DisconnectOutputs()
        {
            foreach (OutputBase output in Outputs)
            {
                if (output.InputReference != NodeTree.INVALID_GUID )
                {
                    InputBase input = NodeTree.FindInput(output.InputReference);
                    if (input != null)
                    {
                        input.OutputReference = NodeTree.INVALID_GUID;
                    }
                }

                NodeTree.Outputs.Remove(output.OutputGuid);
            }
        }
        
        /// <summary>
        /// Does nothing unless a LogicRunner exists and is running. Otherwise it passes control
        /// along the first Flow output, if connected, by executing the linked input's run action.
        /// </summary>
        public void Run()
        {
            // no logic come out of this
            if (NodeTree.LogicRunner == null || !NodeTree.LogicRunner.IsRunning)
            {
                return;
            }

            InputBase nextFlow = FindNextRunInput();
            if (nextFlow != null)
            {
                nextFlow.ExecuteRunAction();
            }
        }

        /// <summary>
        /// Takes the first Flow output in Outputs order and ignores any others. It returns null
        /// when there is no flow output or it is unconnected; otherwise it returns the result of
        /// the tree's input lookup.
        /// </summary>
        public InputBase FindNextRunInput()
        {
            List<OutputBase> flows = FindOutputsOfType(NodeFactory.VarType.Flow);
            if (flows.Count == 0)
            {
                return null;
            }
            
            // Only support a single flow out for now.
            OutputBase flow = flows[0];

            if (flow.InputReference != NodeTree.INVALID_GUID)
            {
                return NodeTree.FindInput(flow.InputReference);
            }
            return null;
        }
        
        /// <summary>
        /// Fires one flow output chosen by the caller. Unlike Run, it does not check the
        /// LogicRunner, and a null or unconnected output does nothing.
        /// </summary>
        protected void RunFlowOutput(OutputBase flowOutput)
        {
            if (flowOutput == null || flowOutput.InputReference == NodeTree.INVALID_GUID)
            {
                return;
            }

            InputBase nextInput = NodeTree.FindInput(flowOutput.InputReference);
            if (nextInput != null)
            {
                nextInput.ExecuteRunAction();
            }
        }
        /// <summary>
        /// Linear search of this node's own inputs only, returning null when the GUID is not among
        /// them. FindOutput below does the same for outputs.
        /// </summary>
        public InputBase FindInput(Guid inputGuid)
        {
            foreach (InputBase input in Inputs)
            {
                if (input.InputGuid == inputGuid)
                {
                    return input;
                }
            }
            return null;
        }
        public OutputBase FindOutput(Guid outputGuid)
        {
            foreach (OutputBase output in Outputs)
            {
                if (output.OutputGuid == outputGuid)
                {
                    return output;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list every time, empty when nothing matches, so callers can test Count as
        /// FindNextRunInput does.
        /// </summary>
        public List<OutputBase> FindOutputsOfType(NodeFactory.VarType type)
        {
            List<OutputBase> foundList = new List<OutputBase>();
            foreach (OutputBase output in Outputs)
            {
                if (output.Type == type)
                {
                    foundList.Add(output);
                }
            }
            return foundList;
        }
        
        public List<InputBase> FindInputsOfType(NodeFactory.VarType type)
        {
            List<InputBase> foundList = new List<InputBase>();
            foreach (InputBase input in Inputs)
            {
                if (input.Type == type)
                {
                    foundList.Add(input);
                }
            }
            return foundList;
        }
        /// <summary>
        /// Gives each input its own new list of the output types it accepts. For example, a Vector3
        /// input gets Vector3 and Vector4, a Vector2 input gets all three vector types, and Float,
        /// Int and Bool inputs all get the same three number types. Any other type, Flow included,
        /// leaves CompatibleTypes untouched.
        /// </summary>
        protected void SetInputCompatibleTypes(InputBase input, NodeFactory.VarType type)
        {
            switch (type)
            {
                // Type that gets all the way down to string
                case NodeFactory.VarType.String:
                    input.CompatibleTypes = new List<NodeFactory.VarType>
                    {
                        NodeFactory.VarType.GameObject,
                        NodeFactory.VarType.Float,
                        NodeFactory.VarType.Bool,
                        NodeFactory.VarType.Int,
                        NodeFactory.VarType.Vector2,
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };
                    break;
                // Type it's self and float for int and bool
                case NodeFactory.VarType.Float:
                case NodeFactory.VarType.Int:
                case NodeFactory.VarType.Bool:
                    input.CompatibleTypes = new List<NodeFactory.VarType>
                    {
                        NodeFactory.VarType.Float,
                        NodeFactory.VarType.Bool,
                        NodeFactory.VarType.Int
                    };
                    break;
                // Vector2 can cast up to bigger vectors
                case NodeFactory.VarType.Vector2:
                    input.CompatibleTypes = new List<NodeFactory.VarType>
                    {
                        NodeFactory.VarType.Vector2,
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };
                    break;
                // Types that cast up only to Vector4
                case NodeFactory.VarType.Vector3:
                    input.CompatibleTypes = new List<NodeFactory.VarType>
                    {
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };
                    break;
                // Set things up to via Types such that they must use themselves
                default:
                    break;
            }
        }

    }
}
