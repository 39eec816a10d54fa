/*
 * Defines a value node that turns a number of seconds into an ISO 8601 duration string. MakeIO
 * names the single float input and binds the string output to GetIsoString. GetIsoString rebuilds
 * the text from the current input each time the output is read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class SecondsToISO8601 : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "01cc75f6-6ba0-474b-bf27-96c1950ebe1c"; } }
        public static string NODE_CLASS_NAME { get { return "Seconds To ISO8601"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        private InputBase m_FloatInput;
        private StringOutput m_StringOutput;

        static SecondsToISO8601()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.String,
            };
        }

        public SecondsToISO8601(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public SecondsToISO8601(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_FloatInput = Inputs[0];
            m_FloatInput.DisplayName = "sec";

            // as gives null if this slot is not a StringOutput, and the next line would then
            // throw.
            m_StringOutput = Outputs[0] as StringOutput;
            m_StringOutput.DisplayName = "result";
            m_StringOutput.SetGetValueFunc(GetIsoString);
        }

        private string GetIsoString()
        {
            // The float widens to double for TimeSpan.FromSeconds, and XmlConvert.ToString writes
            // the span in xsd:duration form: 90 gives PT1M30S. A negative value gives a leading
            // minus. NaN makes FromSeconds throw ArgumentException, and a value beyond the
            // TimeSpan range throws OverflowException.
            return XmlConvert.ToString(TimeSpan.FromSeconds(m_FloatInput.GetFloat()));
        }
    }
}
