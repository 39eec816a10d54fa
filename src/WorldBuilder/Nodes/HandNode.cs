/*
 * Exposes the position, rotation and pointing direction of one tracked hand as three Vector3
 * outputs, each reading the rig held by the node tree's reference provider. Both constructors end
 * in Initialize, which creates the outputs in position, rotation, point direction order and binds
 * each one to a getter. The loading constructor depends on that order when it maps the entry's
 * Outputs[0] to [2] back onto them. m_HandType picks the hand; it defaults to the right hand and
 * is restored from the entry's extra string.
 */
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class HandNode : NodeBase, INodeBase
    {
        /// <summary>
        /// The names of these values are what the stored string must spell, case-sensitively, for
        /// Enum.TryParse to select them.
        /// </summary>
        enum HandType
        {
            LeftHand,
            RightHand
        }

        /// <summary>
        /// Parsed by NodeClassGuid on every read, so it must stay a valid GUID string; it
        /// identifies the node class, not the instance GUID passed to the constructors.
        /// </summary>
        public static string NODE_GUID { get => "ccff5603-5899-4fa5-b2ba-a1dd31da3097"; }
        public static string NODE_CLASS_NAME { get => "Hand"; }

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
        Vector3Output m_PointDirectionOutput;

        /// <summary>
        /// Picks which rig calls the three getters make; any value other than LeftHand reads the
        /// right hand.
        /// </summary>
        HandType m_HandType;

        string m_HandTypeData;

        const string LEFT_HAND = "Left Hand";
        const string RIGHT_HAND = "Right Hand";

        /// <summary>
        /// A fresh node gives each output a new GUID and INVALID_GUID as its reference, which means
        /// unconnected. GroupGuid keeps the INVALID_GUID set by the base constructor.
        /// </summary>
        public HandNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            m_HandTypeData = HandType.RightHand.ToString();
            m_HandType = HandType.RightHand;
            Initialize(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        /// <summary>
        /// The entry needs at least three outputs and an ExtraDataStringId that indexes
        /// nodeFile.StringList. For example, a stored LeftHand selects the left hand, while an
        /// empty or misspelled string resets both fields to RightHand.
        /// </summary>
        public HandNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.getter;
            m_HandTypeData = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];

            if (!Enum.TryParse(m_HandTypeData, out m_HandType))
            {
                m_HandTypeData = HandType.RightHand.ToString();
                m_HandType = HandType.RightHand;
            }

            // Output slots 0, 1 and 2 are read as position, rotation and point direction, the same
            // order in which Initialize adds them to Outputs.
            Initialize(nodeFileEntry.Identity, 
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void Initialize(Guid nodeInstanceGuid, 
            Guid positionOutputId, Guid positionOutputRef, 
            Guid rotationOutputId, Guid rotationOutputRef, 
            Guid pointDirectionOutputId, Guid pointDirectionOutputRef)
        {

            // The false argument sits where NodeBase.AddOutputs passes its editable flag, so these
            // outputs are built non-editable. GetPosition is passed as the value source instead of
            // null.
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

            m_PointDirectionOutput = new Vector3Output(NodeTree,
                nodeInstanceGuid,
                pointDirectionOutputId,
                GetPointDirection,
                false,
                "Vector 3");
            m_PointDirectionOutput.InputReference = pointDirectionOutputRef;
            Outputs.Add(m_PointDirectionOutput);

            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_PointDirectionOutput.DisplayName = "point direction";
        }

        /// <summary>
        /// Returns Vector3.zero while the tree has no rig, so readers get the origin instead of a
        /// null dereference. GetRotation and GetPointDirection follow the same pattern with the
        /// matching rig calls.
        /// </summary>
        Vector3 GetPosition()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
            {
                return Vector3.zero;
            }
            if (m_HandType == HandType.LeftHand)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandPosition();
            }
            return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandPosition();
        }

        Vector3 GetRotation()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
            {
                return Vector3.zero;
            }
            if (m_HandType == HandType.LeftHand)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandRotation();
            }
            return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandRotation();
        }

        Vector3 GetPointDirection()
        {
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
            {
                return Vector3.zero;
            }
            if (m_HandType == HandType.LeftHand)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetLeftHandDirection();
            }
            return NodeTree.ReferenceProvider.HopperReference.Rig.GetRightHandDirection();
        }
    }
}
