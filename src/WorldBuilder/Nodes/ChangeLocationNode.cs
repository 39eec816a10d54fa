/*
 * A terminal flow node with one flow input and no outputs. When the input fires, it tells the
 * logic runner to stop running the tree and then asks the hopper reference to change to the stored
 * location path. The path is empty for a newly created node and is read from the file's string
 * list when a node is loaded.
 */
using System;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class ChangeLocationNode : NodeBase, INodeBase
    {
        public static string NODE_GUID => "30718e87-bb96-49fb-b66f-98a3b8d07e5b";
        public static string NODE_CLASS_NAME => "Change Location";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private InputBase m_FlowIn;
        private string m_LocationPath;

        public ChangeLocationNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            m_LocationPath = "";
            // A new node starts with its flow input unconnected.
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), WorldBuilder.Nodes.NodeTree.INVALID_GUID);
        }

        public ChangeLocationNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // The location path is the file string stored under ExtraDataStringId.
            m_LocationPath = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];        
            MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        /// <summary>
        /// Both constructors use this method, so the input is built the same way; flowInRef is the
        /// stored connection guid when loading and INVALID_GUID for a new node.
        /// </summary>
        private void MakeIO(Guid ownerId, Guid flowInId, Guid flowInRef){
            m_FlowIn = new InputBase(NodeTree, ownerId, flowInId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowIn.OutputReference = flowInRef;
            m_FlowIn.RunAction = ChangeLocation;
            Inputs.Add(m_FlowIn);
        }

        private void ChangeLocation()
        {
            // The tree's run flag is turned off before the location change is requested.
            NodeTree.LogicRunner.SetRunTree(false);
            NodeTree.ReferenceProvider.HopperReference.ChangeLocation(m_LocationPath);
        }
    }
}
