/*
 * Defines a flow-driven graph node that rotates a scene object, found by the id on its object
 * input. It rotates either about a local axis or about an external point and axis, then passes the
 * same object id to its object output. Unlike the table-driven nodes, it builds its ports itself
 * in MakeIO. The new-node constructor gives each port a fresh id with no connection. The loading
 * constructor restores ids and connections from a saved entry by index.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Core.Components;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class RotateNode : NodeBase, INodeBase
    {
        private InputBase m_AngleInput;
        private InputBase m_AxisInput;
        private InputBase m_ExteriorAxisInput;
        private InputBase m_ExteriorCenterInput;
        private InputBase m_GameObjectInput;
        private GameObjectOutput m_GameObjectOutput;

        public static string NODE_GUID
        { get { return "c77ae0be-53ca-4785-ac55-6691fa9759a2";  } }

        public static string NODE_CLASS_NAME
        { get { return "Rotate(scene object)";  } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }

        public RotateNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid)
        {
            // The arguments come in eight id/reference pairs: flow in, object, angle, self axis,
            // external axis, external centre, flow out, and object out. Every reference is
            // INVALID_GUID, so a new node starts unconnected.
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public RotateNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
             : base(nodeTree, nodeFileEntry.Identity)
        {
                
            // The saved entry must hold at least six inputs and two outputs, or the indexing
            // throws. Each index must match the order MakeIO adds ports, or ids would attach to
            // the wrong ports.
            MakeIO(
                nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
                nodeFileEntry.Inputs[3].Identity, nodeFileEntry.Inputs[3].ConnectionGuid,
                nodeFileEntry.Inputs[4].Identity, nodeFileEntry.Inputs[4].ConnectionGuid,
                nodeFileEntry.Inputs[5].Identity, nodeFileEntry.Inputs[5].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);

            // Only the loading path restores a group, so a new node keeps the base default.
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, Guid flowInId, Guid flowInRef, Guid gameObjectInId, Guid gameObjectInRef, Guid angleId, Guid angleRef, Guid axisId, Guid axisRef, Guid extAxisId, Guid extAxisRef, Guid extCenterId, Guid extCenterRef, 
            Guid flowOutId, Guid flowOutRef, Guid gameObjectOutId, Guid gameObjectOutRef)
        {
            var flowIn = new InputBase(NodeTree, nodeInstanceGuid, flowInId, "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            flowIn.OutputReference = flowInRef;
            // The flow input carries RunAction as its action, so the rotation happens as a flow
            // step rather than on value reads.
            flowIn.RunAction = RunAction;
            Inputs.Add(flowIn);

            m_GameObjectInput = new InputBase(NodeTree, nodeInstanceGuid, gameObjectInId, "scene object", NodeFactory.VarType.GameObject, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_GameObjectInput.OutputReference = gameObjectInRef;
            Inputs.Add(m_GameObjectInput);

            m_AngleInput = new InputBase(NodeTree, nodeInstanceGuid, angleId, "angle", NodeFactory.VarType.Float, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_AngleInput.OutputReference = angleRef;
            // Int connections are also accepted for the angle.
            m_AngleInput.CompatibleTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int };
            Inputs.Add(m_AngleInput);

            m_AxisInput = new InputBase(NodeTree, nodeInstanceGuid, axisId, "self Axis(x,y,z,w)", NodeFactory.VarType.Vector3, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_AxisInput.OutputReference = axisRef;
            Inputs.Add(m_AxisInput);

            m_ExteriorAxisInput = new InputBase(NodeTree, nodeInstanceGuid, extAxisId, "ext. Axis(x,y,z)", NodeFactory.VarType.Vector3, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_ExteriorAxisInput.OutputReference = extAxisRef;
            Inputs.Add(m_ExteriorAxisInput);

            m_ExteriorCenterInput = new InputBase(NodeTree, nodeInstanceGuid, extCenterId, "ext. position(x,y,z)", NodeFactory.VarType.Vector3, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_ExteriorCenterInput.OutputReference = extCenterRef;
            Inputs.Add(m_ExteriorCenterInput);

            var outFlow = new OutputBase(NodeTree, nodeInstanceGuid, flowOutId, "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            Outputs.Add(outFlow);
            outFlow.InputReference = flowOutRef;

            // The output passes the input's object id through unchanged, so downstream nodes act
            // on the same scene object.
            m_GameObjectOutput = new GameObjectOutput(NodeTree, nodeInstanceGuid, gameObjectOutId,
                () => {
                    return m_GameObjectInput.GetGameObjectId();
                }, "Object");

            m_GameObjectOutput.InputReference = gameObjectOutRef;
            m_GameObjectOutput.DisplayName = "scene object";
            Outputs.Add(m_GameObjectOutput);
        }

        public void RunAction()
        {
            // The object is resolved fresh from its id on every run. All inputs are read before
            // the branch, even ones the chosen branch ignores.
            var gameObject = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectInput.GetGameObjectId()).gameObject;
            Transform gameObjectTransform = gameObject.transform;
            float angle = m_AngleInput.GetFloat();
            Vector3 axis = m_AxisInput.GetVector3();
            Vector3 extAxis = m_ExteriorAxisInput.GetVector3();
            Vector3 extCenterPoint = m_ExteriorCenterInput.GetVector3();

            // A connected self axis takes priority. Transform.Rotate turns by angle degrees about
            // that axis in the object's local space. For example, 90 about (0,1,0) turns the
            // object a quarter turn around its own up axis.
            if (m_AxisInput.HasValidConnection())
            {
                gameObjectTransform.Rotate(axis, angle, Space.Self);
            }
            else if (m_ExteriorAxisInput.HasValidConnection() && m_ExteriorCenterInput.HasValidConnection())
            {
                // Used only when both the external axis and the centre are connected. The axis is
                // in world space, so 90 about (0,1,0) around the origin moves an object at (1,0,0)
                // to (0,0,-1). With neither case met, nothing rotates.
                gameObjectTransform.RotateAround(extCenterPoint, extAxis, angle);
            }
            // Called whether or not a rotation happened, so the flow continues either way.
            Run();
        }
    }
}
