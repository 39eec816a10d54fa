/*
 * Node that measures the angle between two 2D vector inputs, a and b, and exposes it as one float
 * output. A dropdown picks degrees or radians, signed or unsigned. Both constructors pass the
 * shared static connector types to the base class and then build the dropdown; a saved file entry
 * supplies the chosen operation when it has one. MakeIO binds the result output to Calc, which
 * reads the dropdown and both inputs each time the output is read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    public class AngleV2Node : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "cc7772fa-da02-4033-90fe-56866a1a3d58"; } }
        public static string NODE_CLASS_NAME { get { return "Angle (x,y)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static AngleV2Node()   // Static constructor => called once per type
        {
            // There are two Vector2 inputs and one Float output, shared by all instances. The
            // operation names are both the dropdown's choices and the exact strings Calc switches
            // on.
            List<NodeFactory.VarType> input = new List<NodeFactory.VarType>();
            input.Add(NodeFactory.VarType.Vector2);
            input.Add(NodeFactory.VarType.Vector2);
            m_InputTypes = input;
            List<NodeFactory.VarType> output = new List<NodeFactory.VarType>();
            output.Add(NodeFactory.VarType.Float);
            m_OutputTypes = output;
            m_OperationList = new List<string> {"Degree signed",
                                                "Degree unsigned",
                                                "Radian signed",
                                                "Radian unsigned" };
        }

        #endregion Node class definition
        InputBase m_AVector;
        InputBase m_BVector;
        FloatOutput m_ResultOutput;
        NodeOperationDropdown m_OperationHandler;
        static List<string> m_OperationList;

        public AngleV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("Degree unsigned", null, null, m_OperationList);
        }

        public AngleV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // A saved node keeps its operation name in the file's string list. An entry with an
            // invalid id falls back to the same default as a new node.
            string operationStr =
                (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID) ?
                nodeFile.StringList[nodeFileEntry.ExtraDataStringId] :
                "Degree unsigned";
            m_OperationHandler = new NodeOperationDropdown(operationStr, null, null, m_OperationList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";
            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        float Calc()
        {
            // The operation is read on every evaluation, so a dropdown change takes effect at the
            // next read. A name that matches no case yields 0.
            switch(m_OperationHandler.Operation)
            {
                case "Degree signed":
                    // Unity's signed angle runs from a to b in [-180, 180], positive
                    // counterclockwise. For example, a=(1,0) and b=(0,1) gives 90, and swapping
                    // them gives -90; the unsigned cases return 90 for both.
                    return UnityEngine.Vector2.SignedAngle(m_AVector.GetVector2(), m_BVector.GetVector2());
                case "Degree unsigned":
                    return UnityEngine.Vector2.Angle(m_AVector.GetVector2(), m_BVector.GetVector2());
                case "Radian signed":
                    // Degrees are multiplied by pi/180, so 90 becomes about 1.5708 and 180 becomes
                    // about 3.1416.
                    return UnityEngine.Vector2.SignedAngle(m_AVector.GetVector2(), m_BVector.GetVector2())*(float)Math.PI/180.0f;
                case "Radian unsigned":
                    return UnityEngine.Vector2.Angle(m_AVector.GetVector2(), m_BVector.GetVector2())*(float)Math.PI/180.0f;
            }
            return 0.0f;
        }
    }
}
