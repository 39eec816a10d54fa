/*
 * Node with no inputs that offers a flow output and a float output giving the frame time in
 * seconds. The static type lists fix output 0 as Flow and output 1 as Float. MakeIO labels the
 * float output and binds it to a getter, while the flow output is left as the base class built it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class UpdateNode : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "c2215f54-749a-4216-836b-b2307e5a89ad"; } }
        public static string NODE_CLASS_NAME { get { return "Update"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static UpdateNode()   // Static constructor => called once per type
        {
            // The input list is empty, not null, so the base class receives zero input types.
            m_InputTypes = new List<NodeFactory.VarType>();
            List<NodeFactory.VarType> output = new List<NodeFactory.VarType>();
            output.Add(NodeFactory.VarType.Flow);
            output.Add(NodeFactory.VarType.Float);
            m_OutputTypes = output;
        }

        #endregion Node class definition
        private FloatOutput m_DeltaSecondsOutput;

        public UpdateNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public UpdateNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // Index 1 matches the Float entry added second in the static constructor; index 0 is
            // the flow output.
            m_DeltaSecondsOutput = Outputs[1] as FloatOutput;
            m_DeltaSecondsOutput.DisplayName = "delta time";
            m_DeltaSecondsOutput.SetGetValueFunc(() =>
            { 
                // The value is read at each evaluation, so it returns Unity's interval since the
                // previous frame at that moment, for example about 0.0167 at 60 frames per second.
                return Time.deltaTime;
            });
        }
    }
}
