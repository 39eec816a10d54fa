/*
 * Writes text into an object's TextObjectData component when the "Set Text" flow input runs. The
 * object comes from the GameObject input through ObjectManager, and the string comes from the Text
 * input. That input also accepts Float and Int connections. If the object, its component or the
 * text is missing, the method returns without starting the outgoing flow. A new node gets fresh
 * port GUIDs. A loaded node reuses the saved identities and connections.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;


namespace WorldBuilder.Nodes
{
    public class TextDisplayNode : NodeBase
    {
        IO.InputBase m_FlowIn;
        IO.InputBase m_GameObjectIn;
        IO.InputBase m_TextIn;


        public static string NODE_GUID { get => "e7d40495-2d59-4b71-9f73-3b71480c3953"; }
        public static string NODE_CLASS_NAME { get => "Display Text"; }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get => NODE_CLASS_NAME; }

        public TextDisplayNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // Only this constructor sets VariableMode. A node loaded from a file keeps whatever
            // the base constructor sets.
            VariableMode = VarMode.getter;
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public TextDisplayNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Saved ports are read by index in MakeIO's order: inputs 0 flow, 1 object, 2 text;
            // output 0 flow.
            MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid ownerId, Guid flowInId, Guid flowInRef, Guid goInputId, Guid goInputRef, Guid textInputId, Guid textInputRef, Guid flowOutId, Guid flowOutRef)
        {
            // Input
            m_FlowIn = new IO.InputBase(NodeTree, ownerId, flowInId, "Set Text", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowIn.OutputReference = flowInRef;
            m_FlowIn.RunAction = SetText;
            Inputs.Add(m_FlowIn);

            m_GameObjectIn = new IO.InputBase(NodeTree, ownerId, goInputId, "Text Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
            m_GameObjectIn.OutputReference = goInputRef;
            Inputs.Add(m_GameObjectIn);

            // CompatibleTypes also lets Float and Int outputs connect here, and they are read
            // through GetString like a string.
            m_TextIn = new IO.InputBase(NodeTree, ownerId, textInputId, "Text", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED)
            {
                CompatibleTypes = new List<NodeFactory.VarType>() {
                    NodeFactory.VarType.Float, 
                    NodeFactory.VarType.Int }

            };
            m_TextIn.OutputReference = textInputRef;
            Inputs.Add(m_TextIn);

            // Output
            IO.OutputBase flowOut = new IO.OutputBase(NodeTree, ownerId, flowOutId, "Start", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            flowOut.InputReference = flowOutRef;
            Outputs.Add(flowOut);
        }

        private void SetText()
        {
            TextObjectData textData = GetTextData();
            // Returning before Run means nodes after this one do not fire when no text component
            // is found.
            if (textData == null)
                return;

            string text = m_TextIn.GetString();

            if (text == null)
                return;

            textData.SetText(text);
            Run();
        }

        TextObjectData GetTextData()
        {
            // The null-conditional operator turns a failed identifier lookup into a null object
            // instead of an exception.
            GameObject gameObject = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;

            if (gameObject != null)
            {
                return gameObject.GetComponent<TextObjectData>();
            }
            else
            {
                return null;
            }
        }
    }
}
