/*
 * Defines a graph node that joins two text inputs into one string output. The static constructor
 * fixes the port types, and both instance constructors hand those lists to the base. MakeIO then
 * takes the ports, names them, sets which other types the inputs accept, and binds the output to
 * Combine. The result is never stored: the output holds a delegate, so Combine runs again each
 * time the value is requested.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class CombineTextNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "b744448c-bab8-464f-8f9f-d90ee74fc366"; } }
        public static string NODE_CLASS_NAME { get { return "Combine Text"; } }

        /// <summary>
        /// Parses the fixed string on every read, so each call returns an equal Guid.
        /// </summary>
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        /// <summary>
        /// The runtime runs this before either instance constructor, so the lists are never null
        /// when passed to the base. MakeIO reads Inputs[0] and Inputs[1] as the two parts, so this
        /// list's length and order must match those indexes.
        /// </summary>
        static CombineTextNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.String,
                NodeFactory.VarType.String,
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.String,
            };
        }

        public CombineTextNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        /// <summary>
        /// Takes the node's identity from the saved entry and passes that entry on. The other
        /// constructor takes a caller-supplied Guid and passes null in its place.
        /// </summary>
        public CombineTextNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        private InputBase m_Part1Input;
        private InputBase m_Part2Input;
        private StringOutput m_Result;

        /// <summary>
        /// One list object is shared by both inputs of every instance. Changing its contents
        /// through any input changes it for all of them.
        /// </summary>
        private static List<NodeFactory.VarType> m_CompatibleTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.GameObject,
            NodeFactory.VarType.Float,
            NodeFactory.VarType.Bool,
            NodeFactory.VarType.Int,
            NodeFactory.VarType.Vector2,
            NodeFactory.VarType.Vector3,
            NodeFactory.VarType.Vector4,
        };

        /// <summary>
        /// Runs after the fields below are declared but before Combine can work, since Combine
        /// reads m_Part1Input and m_Part2Input, which are set only here.
        /// </summary>
        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_Part1Input = Inputs[0];
            m_Part1Input.DisplayName = "part 1";
            m_Part1Input.CompatibleTypes = m_CompatibleTypes;

            m_Part2Input = Inputs[1];
            m_Part2Input.DisplayName = "part 2";
            m_Part2Input.CompatibleTypes = m_CompatibleTypes;

            // as gives null if this slot is not a StringOutput, and the DisplayName assignment on
            // the next line would then throw.
            m_Result = Outputs[0] as StringOutput;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(Combine);
        }

        private string Combine()
        {
            // Plain concatenation with no separator: "foo" and "bar" give "foobar". A null from
            // either side counts as empty in C# string concatenation.
            return m_Part1Input.GetString() + m_Part2Input.GetString();
        }
    }
}
