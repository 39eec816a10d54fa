/*
 * Wraps one scene object as a graph node that exposes its transform and visibility as outputs and,
 * in setter mode, writes connected values back onto that object when flow reaches it. Both kinds
 * of constructor go through MakeInputs and MakeOutputs, which build the pins in a fixed order. The
 * file constructor reads saved pins by index, so that order is also the save layout. Outputs are
 * computed on demand from the id held in m_GameObjectId, so once RunAction replaces that id from
 * the object input, every later output read follows the new object. A missing object is tolerated:
 * outputs fall back to default values and RunAction still passes flow on.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class GameObjectNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "3d7601b1-cbbb-4c39-bfc1-f069abc5af10"; } }

        public static string NODE_CLASS_NAME { get { return "Scene Object"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        /// Can be found in the array of node creation in the FilterContextMenu
        public static bool IsSearchable { get { return false; } }

        /// <summary>
        /// Looked up in ObjectManager on every output read and in RunAction; set by the constructor
        /// and overwritten by RunAction whenever the object input is connected.
        /// </summary>
        Guid m_GameObjectId;

        /// <summary>
        /// Outputs are added in this order, so saved output indexes 0 to 7 map to flow, object,
        /// position, rotation, scale, relative position, relative rotation and visibility.
        /// </summary>
        OutputBase m_FlowOutput;

        GameObjectOutput m_GameObjectOutput;
        Vector3Output m_PositionOutput;
        Vector4Output m_RotationOutput;
        Vector3Output m_ScaleOutput;
        Vector3Output m_LocalPositionOutput;
        Vector4Output m_LocalRotationOutput;
        BoolOutput m_VisibilityOutput;

        /// <summary>
        /// Input pins are created only for setter nodes and stay null on getters. Saved input
        /// indexes 0 to 8 map to flow, object, position, rotation, scale, relative position,
        /// relative rotation, visibility and set fly back, the order in which MakeInputs adds them.
        /// </summary>
        InputBase m_FlowInput;

        InputBase m_GameObjectInput;
        InputBase m_PositionInput;
        InputBase m_RotationInput;
        InputBase m_ScaleInput;
        InputBase m_LocalPositionInput;
        InputBase m_LocalRotationInput;
        InputBase m_VisibilityInput;
        InputBase m_SetFlyBackInput;

        /// <summary>
        /// Rebuilds a node from a saved entry, reusing each pin's saved identity and connection so
        /// links to other nodes survive a reload.
        /// </summary>
        public GameObjectNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity)
        {
            // Assigned before MakeInputs and MakeOutputs run, because both branch on IsSetter and
            // IsGetter.
            VariableMode = nodeFileEntry.VarMode;
            Title = nodeFileEntry.Title;

            // Inputs 0 to 6 must be present, while 7 and 8 are optional. With a Count of 8, the
            // visibility input keeps its saved pin but set fly back gets a new id and an
            // INVALID_GUID connection; with 7, both are recreated that way.
            if (IsSetter) // a getter node is saved without inputs
            MakeInputs(nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
                nodeFileEntry.Inputs[3].Identity, nodeFileEntry.Inputs[3].ConnectionGuid,
                nodeFileEntry.Inputs[4].Identity, nodeFileEntry.Inputs[4].ConnectionGuid,
                nodeFileEntry.Inputs[5].Identity, nodeFileEntry.Inputs[5].ConnectionGuid,
                nodeFileEntry.Inputs[6].Identity, nodeFileEntry.Inputs[6].ConnectionGuid,
                nodeFileEntry.Inputs.Count < 8 ? Guid.NewGuid() : nodeFileEntry.Inputs[7].Identity, nodeFileEntry.Inputs.Count < 8 ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[7].ConnectionGuid,
                nodeFileEntry.Inputs.Count < 9 ? Guid.NewGuid() : nodeFileEntry.Inputs[8].Identity, nodeFileEntry.Inputs.Count < 9 ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[8].ConnectionGuid);

            // The object id is stored in GameObjectReferenceList under the identity of saved
            // output 1, the object pin. Output 7 (visibility) is optional and, when it is absent,
            // gets a fresh id and no connection.
            MakeOutputs(nodeFileEntry.Identity, nodeFile.GameObjectReferenceList[nodeFileEntry.Outputs[1].Identity],
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid,
                nodeFileEntry.Outputs[3].Identity, nodeFileEntry.Outputs[3].ConnectionGuid,
                nodeFileEntry.Outputs[4].Identity, nodeFileEntry.Outputs[4].ConnectionGuid,
                nodeFileEntry.Outputs[5].Identity, nodeFileEntry.Outputs[5].ConnectionGuid,
                nodeFileEntry.Outputs[6].Identity, nodeFileEntry.Outputs[6].ConnectionGuid,
                nodeFileEntry.Outputs.Count < 8 ? Guid.NewGuid() : nodeFileEntry.Outputs[7].Identity, nodeFileEntry.Outputs.Count < 8 ? NodeTree.INVALID_GUID : nodeFileEntry.Outputs[7].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        /// <summary>
        /// Creates a getter whose object id is INVALID_GUID, with all pins fresh and unconnected.
        /// </summary>
        public GameObjectNode(NodeTree nodeTree, System.Guid nodeInstanceGuid)
            : this(nodeTree, nodeInstanceGuid, NodeTree.INVALID_GUID, VarMode.getter)
        {
        }

        /// <summary>
        /// Creates a fresh node in which every pin gets a new id and INVALID_GUID as its
        /// connection. MakeInputs is called in every mode but returns at once for a non-setter, so
        /// a getter ends up with outputs only.
        /// </summary>
        public GameObjectNode(NodeTree nodeTree, System.Guid nodeInstanceGuid, System.Guid gameObjectId, VarMode varMode = VarMode.getter)
            : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = varMode;

            MakeInputs(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID,
                                         Guid.NewGuid(), NodeTree.INVALID_GUID );

            MakeOutputs(nodeInstanceGuid, gameObjectId, Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID,
                                                        Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        /// <summary>
        /// Stores the object id, builds the eight output pins and appends them to Outputs in
        /// saved-index order. Each pin's value is a delegate evaluated when it is read, not a
        /// snapshot taken here.
        /// </summary>
        private void MakeOutputs(Guid nodeInstanceGuid, Guid gameObjectId,
            Guid flowOutId, Guid flowOutRef,
            Guid goOutId, Guid goOutRef,
            Guid posOutId, Guid posOutRef,
            Guid rotOutId, Guid rotOutRef,
            Guid scaleOutId, Guid scaleOutRef,
            Guid localPosId, Guid localPosRef,
            Guid localRotId, Guid localRotRef,
            Guid visibilityId, Guid visibilityRef)
        {
            m_GameObjectId = gameObjectId;

            ObjectIdentifierData objectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData(gameObjectId);
            // m_IsValid is only cleared here; nothing in this method sets it back to true.
            if (objectIdentifierData == null)
            {
                m_IsValid = false;
            }

            // The outputs read the node's object as it is when they are read: a setter's object input can switch it.
            Transform trans() => ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId)?.transform;
            // Like trans, returns null when the id no longer resolves or when the object has no
            // VisibilityData component; the output lambdas turn null into default values.
            VisibilityData visibilityData() => ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId)?.GetComponent<VisibilityData>();

            // When the object is not found, Title keeps the value it already had, which is the
            // saved title in the file constructor.
            if (objectIdentifierData != null)
                Title = objectIdentifierData.Name;

            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutRef;

            // Hands out the current m_GameObjectId rather than the constructor argument, so
            // downstream nodes see any object switch made by RunAction.
            m_GameObjectOutput = new GameObjectOutput(NodeTree, nodeInstanceGuid, goOutId, () => m_GameObjectId, "Object");
            m_GameObjectOutput.InputReference = goOutRef;

            // default is Vector3.zero here, so a missing object reads as position (0, 0, 0).
            m_PositionOutput = new Vector3Output(NodeTree, nodeInstanceGuid, posOutId, () => trans() is Transform t ? t.position : default, false, "Vector 3");
            m_PositionOutput.InputReference = posOutRef;

            // Rotations travel as a Vector4 holding the quaternion components in x, y, z, w order,
            // which RunAction reads back in the same order. A missing object reads as all zeros.
            m_RotationOutput = new Vector4Output(NodeTree, nodeInstanceGuid, rotOutId, () => trans() is Transform t ? new Vector4(t.rotation.x, t.rotation.y, t.rotation.z, t.rotation.w) : default, false, "Vector 4");
            m_RotationOutput.InputReference = rotOutRef;

            // Scale is read from localScale, the same property RunAction writes.
            m_ScaleOutput = new Vector3Output(NodeTree, nodeInstanceGuid, scaleOutId, () => trans() is Transform t ? t.localScale : default, false, "Vector 3");
            m_ScaleOutput.InputReference = scaleOutRef;

            m_LocalPositionOutput = new Vector3Output(NodeTree, nodeInstanceGuid, localPosId, () => trans() is Transform t ? t.localPosition : default, false, "Vector 3");
            m_LocalPositionOutput.InputReference = localPosRef;

            m_LocalRotationOutput = new Vector4Output(NodeTree, nodeInstanceGuid, localRotId, () => trans() is Transform t ? new Vector4(t.localRotation.x, t.localRotation.y, t.localRotation.z, t.localRotation.w) : default, false, "Vector 4");
            m_LocalRotationOutput.InputReference = localRotRef;

            // Reads false both when the object is hidden and when the object or its VisibilityData
            // component is missing.
            m_VisibilityOutput = new BoolOutput(NodeTree, nodeInstanceGuid, visibilityId, () => visibilityData() is VisibilityData v && v.IsVisible, false, "Boolean");
            m_VisibilityOutput.InputReference = visibilityRef;

            m_GameObjectOutput.DisplayName = "scene object";
            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_ScaleOutput.DisplayName = "scale";
            m_LocalPositionOutput.DisplayName = "relative position";
            m_LocalRotationOutput.DisplayName = "relative rotation";
            m_VisibilityOutput.DisplayName = "visibility";


            // This add order fixes the output indexes that the file constructor reads back, so
            // reordering these lines would attach saved ids and connections to the wrong pins.
            Outputs.Add(m_FlowOutput);
            Outputs.Add(m_GameObjectOutput);
            Outputs.Add(m_PositionOutput);
            Outputs.Add(m_RotationOutput);
            Outputs.Add(m_ScaleOutput);
            Outputs.Add(m_LocalPositionOutput);
            Outputs.Add(m_LocalRotationOutput);
            Outputs.Add(m_VisibilityOutput);
        }

        /// <summary>
        /// Builds the nine input pins for a setter. For any other mode it returns without creating
        /// pins, leaving the input fields null.
        /// </summary>
        private void MakeInputs(Guid nodeInstanceGuid,
            Guid flowId, Guid flowRef,
            Guid goId, Guid goRef,
            Guid posId, Guid posRef,
            Guid rotId, Guid rotRef,
            Guid scaleId, Guid scaleRef,
            Guid localPosId, Guid localPosRef,
            Guid localRotId, Guid localRotRef,
            Guid visibilityId, Guid visibilityRef,
            Guid setFlyBackId, Guid setFlyBackRef)
        {
            if (!IsSetter)
                return; // if the nodes is not a setter it doesn't have any inputs

            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, flowId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            // Flow arriving at this pin calls RunAction, which applies the connected values to the
            // object.
            m_FlowInput.RunAction = RunAction;
            m_FlowInput.OutputReference = flowRef;

            m_GameObjectInput = new InputBase(NodeTree, nodeInstanceGuid, goId, IsGetter ? "" : "object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
            m_GameObjectInput.OutputReference = goRef;

            m_PositionInput = new InputBase(NodeTree, nodeInstanceGuid, posId, IsGetter ? "" : "position", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
            m_PositionInput.OutputReference = posRef;

            m_RotationInput = new InputBase(NodeTree, nodeInstanceGuid, rotId, IsGetter ? "" : "rotation", NodeFactory.VarType.Vector4, SYMBOL_CIRCLE_FILLED);
            m_RotationInput.OutputReference = rotRef;

            m_ScaleInput = new InputBase(NodeTree, nodeInstanceGuid, scaleId, IsGetter ? "" : "scale", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
            m_ScaleInput.OutputReference = scaleRef;

            m_LocalPositionInput = new InputBase(NodeTree, nodeInstanceGuid, localPosId, IsGetter ? "" : "relative position", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
            m_LocalPositionInput.OutputReference = localPosRef;

            m_LocalRotationInput = new InputBase(NodeTree, nodeInstanceGuid, localRotId, IsGetter ? "" : "relative rotation", NodeFactory.VarType.Vector4, SYMBOL_CIRCLE_FILLED);
            m_LocalRotationInput.OutputReference = localRotRef;

            m_VisibilityInput = new InputBase(NodeTree, nodeInstanceGuid, visibilityId, IsGetter ? "" : "visibility", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED);
            m_VisibilityInput.OutputReference = visibilityRef;

            m_SetFlyBackInput = new InputBase(NodeTree, nodeInstanceGuid, setFlyBackId, "set fly back", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED);
            m_SetFlyBackInput.OutputReference = setFlyBackRef;

            // This add order sets saved input indexes 0 to 8, and the file constructor treats the
            // last two of them as optional.
            Inputs.Add(m_FlowInput);
            Inputs.Add(m_GameObjectInput);
            Inputs.Add(m_PositionInput);
            Inputs.Add(m_RotationInput);
            Inputs.Add(m_ScaleInput);
            Inputs.Add(m_LocalPositionInput);
            Inputs.Add(m_LocalRotationInput);
            Inputs.Add(m_VisibilityInput);
            Inputs.Add(m_SetFlyBackInput);
        }

        /// <summary>
        /// Looks the object up again and clears m_IsValid if the identifier data, its GameObject or
        /// its Transform is missing. It never sets the flag to true, so when all three lookups
        /// succeed the result is whatever m_IsValid already held.
        /// </summary>
        public override bool Validate()
        {
            ObjectIdentifierData objectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId);
            if (objectIdentifierData == null)
            {
                m_IsValid = false;
            }

            GameObject go = (objectIdentifierData != null) ? objectIdentifierData.gameObject : null;
            // Unity's overloaded == also reports a destroyed GameObject as null, so a deleted
            // scene object fails this check.
            if (go == null)
            {
                m_IsValid = false;
            }

            Transform trans = (go != null) ? go.transform : null;
            if (trans == null)
            {
                m_IsValid = false;
            }

            return m_IsValid;
        }

        /// <summary>
        /// Flow entry point, wired to the flow input. A setter first resolves its target, then
        /// applies each connected input to it, then calls Run to pass flow on; a getter only calls
        /// Run.
        /// </summary>
        public void RunAction()
        {
            ObjectIdentifierData objectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId);
            GameObject go = (objectIdentifierData != null) ? objectIdentifierData.gameObject : null;

            if (IsSetter)
            {
                // A connected object input replaces m_GameObjectId and nothing resets it, so later
                // runs and all output reads follow the new object.
                if (m_GameObjectInput.HasValidConnection())
                {
                    GameObjectOutput gameObjectOutput = NodeTree.FindOutput(m_GameObjectInput.OutputReference) as GameObjectOutput;
                    m_GameObjectId = gameObjectOutput.GameObjectValue;

                    ObjectIdentifierData outData = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId);
                    if (outData != null)
                    {
                        // Also replaces the title given by MakeOutputs, so the node shows the name
                        // of the object it now targets.
                        Title = outData.name;
                        go = outData.gameObject;
                    }
                }

                // When there is no object, none of the writes happen but flow still continues, so
                // downstream nodes run anyway.
                if (go == null)
                {
                    Run();
                    return;
                }

                // The writes below run in this order and each overwrites the transform. If
                // position and relative position are both connected, the relative position is
                // applied last and decides where the object ends up.
                if (m_PositionInput.HasValidConnection())
                {
                    Vector3Output vector3Output = NodeTree.FindOutput(m_PositionInput.OutputReference) as Vector3Output;
                    go.transform.position = vector3Output.Vector3Value;
                }

                if (m_RotationInput.HasValidConnection())
                {
                    Vector4Output vector4Output = NodeTree.FindOutput(m_RotationInput.OutputReference) as Vector4Output;
                    go.transform.rotation = new Quaternion(vector4Output.Vector4Value.x, vector4Output.Vector4Value.y, vector4Output.Vector4Value.z, vector4Output.Vector4Value.w);
                }

                if (m_ScaleInput.HasValidConnection())
                {
                    Vector3Output vector3Output = NodeTree.FindOutput(m_ScaleInput.OutputReference) as Vector3Output;
                    // The scale input writes localScale, the same property the scale output reads.
                    go.transform.localScale = vector3Output.Vector3Value;
                }

                if (m_LocalPositionInput.HasValidConnection())
                {
                    Vector3Output vector3Output = NodeTree.FindOutput(m_LocalPositionInput.OutputReference) as Vector3Output;
                    go.transform.localPosition = vector3Output.Vector3Value;
                }

                if (m_LocalRotationInput.HasValidConnection())
                {
                    Vector4Output vector4Output = NodeTree.FindOutput(m_LocalRotationInput.OutputReference) as Vector4Output;
                    go.transform.localRotation = new Quaternion(vector4Output.Vector4Value.x, vector4Output.Vector4Value.y, vector4Output.Vector4Value.z, vector4Output.Vector4Value.w);
                }

                if (m_VisibilityInput.HasValidConnection())
                {
                    BoolOutput boolOutput = NodeTree.FindOutput(m_VisibilityInput.OutputReference) as BoolOutput;
                    // An object without a VisibilityData component ignores the visibility input
                    // without error.
                    VisibilityData visibilityData = go.GetComponent<VisibilityData>();
                    if (visibilityData != null)
                        visibilityData.ChangeVisibility(boolOutput.BoolValue);
                }

                if (m_SetFlyBackInput.HasValidConnection())
                {
                    BoolOutput boolOutput = NodeTree.FindOutput(m_SetFlyBackInput.OutputReference) as BoolOutput;
                    // In the same way, set fly back is skipped when the object has no
                    // VisualObjectData component.
                    VisualObjectData visualObjectData = go.GetComponent<VisualObjectData>();
                    if (visualObjectData != null)
                        visualObjectData.SetFlyBack(boolOutput.BoolValue);
                }
            }

            // Reached by getters and by setters that found an object, so every path through
            // RunAction ends in exactly one call to Run.
            Run();
        }
    }
}
