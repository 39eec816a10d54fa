/*
 * Node that outputs the unsigned angle between two 3D vector inputs, a and b, as a float in
 * degrees or radians. It follows the same setup as the 2D angle node: shared static connector
 * types, a dropdown whose saved choice is restored from the file entry, and a result output bound
 * to Calc. Only unsigned operations are offered.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    public class AngleV3Node : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "2649127e-4e40-475f-8110-9abc1bf5dd3a"; } }
        public static string NODE_CLASS_NAME { get { return "Angle (x,y,z)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static AngleV3Node()   // Static constructor => called once per type
        {
            // There are two Vector3 inputs and one Float output, shared by all instances. The two
            // operation names are the exact strings Calc matches.
            List<NodeFactory.VarType> input = new List<NodeFactory.VarType>();
            input.Add(NodeFactory.VarType.Vector3);
            input.Add(NodeFactory.VarType.Vector3);
            m_InputTypes = input;
            List<NodeFactory.VarType> output = new List<NodeFactory.VarType>();
            output.Add(NodeFactory.VarType.Float);
            m_OutputTypes = output;
            m_OperationList = new List<string> {
                                                "Degree unsigned",
                                                "Radian unsigned" };
        }

        #endregion Node class definition
        InputBase m_AVector;
        InputBase m_BVector;
        FloatOutput m_ResultOutput;
        NodeOperationDropdown m_OperationHandler;
        static List<string> m_OperationList;

        public AngleV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("Degree unsigned", null, null, m_OperationList);
        }

        public AngleV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Without a stored string id the node falls back to degrees. A stored name other than
            // the two listed makes Calc return 0.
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

        /// <summary>
        /// Both inputs are read at call time, so upstream changes show at the next read of the
        /// output.
        /// </summary>
        float Calc()
        {
            switch(m_OperationHandler.Operation)
            {
                case "Degree unsigned":
                    // Vector3.Angle returns degrees in [0, 180] whatever the argument order. For
                    // example, a=(1,0,0) and b=(0,0,1) gives 90.
                    return UnityEngine.Vector3.Angle(m_AVector.GetVector3(), m_BVector.GetVector3());
                case "Radian unsigned":
                    // Multiplying by pi/180 turns 90 degrees into about 1.5708.
                    return UnityEngine.Vector3.Angle(m_AVector.GetVector3(), m_BVector.GetVector3())*(float)Math.PI/180.0f;
            }
            return 0.0f;
        }
    }
}
