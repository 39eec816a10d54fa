/*
 * Exposes the tracked head's position, rotation and gaze direction as three Vector3 outputs that
 * query the rig held by the node tree's reference provider, returning zero vectors while no rig is
 * set. Both constructors funnel into Initialize, which creates and registers the outputs in
 * position, rotation, gaze order. The loading constructor relies on that order when it maps the
 * file entry's Outputs[0] to [2] back onto them. The node is flagged as a getter only.
 */
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class HeadNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get => "66ee6931-a74e-483e-9d96-e77b79a8632f"; }
        public static string NODE_CLASS_NAME { get => "Head"; }

        public override Guid NodeClassGuid
        {
            get => Guid.Parse(NODE_GUID);
        }
        public override string NodeClassName
        {
            get => NODE_CLASS_NAME;
        }

        Vector3Output m_PositionOutput;
        Vector3Output m_RotationOutput;
        Vector3Output m_DirectionOutput;

        /// <summary>
        /// New node: every output gets a fresh GUID and starts unconnected with INVALID_GUID, and
        /// GroupGuid stays at the INVALID_GUID set by the base constructor.
        /// </summary>
        public HeadNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            Initialize(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        /// <summary>
        /// The entry must hold at least three outputs. Their stored identities and connection GUIDs
        /// are put back, so the links saved with them are kept, and the group comes from the entry.
        /// </summary>
        public HeadNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.getter;
            Initialize(nodeFileEntry.Identity, 
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void Initialize(Guid nodeInstanceGuid, 
            Guid positionOutputId, Guid positionOutputRef, 
            Guid rotationOutputId, Guid rotationOutputRef, 
            Guid directionOutputId, Guid directionOutputRef)
        {

            // The false argument matches the editable-flag position used in NodeBase.AddOutputs,
            // so all three outputs are non-editable.
            m_PositionOutput = new Vector3Output(NodeTree,
                nodeInstanceGuid,
                positionOutputId,
                GetPosition,
                false,
                "Vector 3");
            m_PositionOutput.InputReference = positionOutputRef;
            Outputs.Add(m_PositionOutput);

            m_RotationOutput = new Vector3Output(NodeTree,
                nodeInstanceGuid,
                rotationOutputId,
                GetRotation,
                false,
                "Vector 3");
            m_RotationOutput.InputReference = rotationOutputRef;
            Outputs.Add(m_RotationOutput);

            m_DirectionOutput = new Vector3Output(NodeTree,
                nodeInstanceGuid,
                directionOutputId,
                GetGazeDirection,
                false,
                "Vector 3");
            m_DirectionOutput.InputReference = directionOutputRef;
            Outputs.Add(m_DirectionOutput);

            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_DirectionOutput.DisplayName = "gaze direction";
        }

        /// <summary>
        /// Checks the rig on every call because it can be null. All three getters return
        /// Vector3.zero in that case.
        /// </summary>
        Vector3 GetPosition()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetHeadPosition();
            }
            return Vector3.zero;
        }

        Vector3 GetRotation()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetHeadRotation();
            }
            return Vector3.zero;
        }

        Vector3 GetGazeDirection()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetGazeDirection();
            }
            return Vector3.zero;
        }
    }
}
