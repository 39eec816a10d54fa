/*
 * Gives a graph node a float input, a float output holding a literal value, or both, depending on
 * IsSetter and IsGetter. Both constructors funnel into MakeIO, which creates the ports, sets their
 * connection references and adds them to Inputs and Outputs.
 */
using System;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class FloatNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Each port is created only when its IsGetter or IsSetter branch runs in MakeIO; otherwise
        /// it stays null.
        /// </summary>
        FloatOutput m_FloatOutput;
        InputBase m_FloatInput;

        public static string NODE_GUID => "75e02e6c-1985-41ac-8290-fa7666209b61";
        public static string NODE_CLASS_NAME => "Float";

        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        public FloatNode( NodeTree nodeTree, Guid nodeInstanceGuid )
            : base( nodeTree, nodeInstanceGuid )
        {
            VariableMode = VarMode.literal;

            // A new node gets fresh port ids, a value of 0 and INVALID_GUID for both connection
            // references.
            MakeIO( nodeInstanceGuid, 0.0f, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID );
        }

        public FloatNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base( nodeTree, nodeFileEntry.Identity )
        {
            VariableMode = VarMode.literal;

            // The file entry is indexed only under the matching flag, so Inputs[0] and Outputs[0]
            // are read only when that port exists. The value comes from nodeFile.FloatList keyed
            // by the output's id.
            MakeIO( nodeFileEntry.Identity, IsGetter ? nodeFile.FloatList[ nodeFileEntry.Outputs[ 0 ].Identity ] : 0.0f,
                            IsSetter ? nodeFileEntry.Inputs[ 0 ].Identity : NodeTree.INVALID_GUID, IsSetter ? nodeFileEntry.Inputs[ 0 ].ConnectionGuid : NodeTree.INVALID_GUID,
                            IsGetter ? nodeFileEntry.Outputs[ 0 ].Identity : NodeTree.INVALID_GUID, IsGetter ? nodeFileEntry.Outputs[ 0 ].ConnectionGuid : NodeTree.INVALID_GUID );

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void MakeIO( Guid nodeInstanceGuid, float floatValue, Guid floatInputId, Guid floatInputRef, Guid floatOutputId, Guid floatOutputRef )
        {
            if( IsSetter )
            {
                m_FloatInput = new InputBase( NodeTree, nodeInstanceGuid, floatInputId, "Float", NodeFactory.VarType.Float, SYMBOL_CIRCLE_FILLED );
                m_FloatInput.OutputReference = floatInputRef;
                Inputs.Add( m_FloatInput );
            }

            if( IsGetter )
            {
                m_FloatOutput = new FloatOutput( NodeTree, nodeInstanceGuid, floatOutputId, null, IsEditable, "Decimal Number" );
                m_FloatOutput.InputReference = floatOutputRef;
                m_FloatOutput.FloatValue = floatValue;

                Outputs.Add( m_FloatOutput );
            }
        }
    }
}
