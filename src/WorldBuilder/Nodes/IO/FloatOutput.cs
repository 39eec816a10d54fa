/*
 * Defines a decimal-number output, built on StringOutput, that reads its value through a swappable
 * Func<float>. The default getter returns the linked input's float when that input reports a valid
 * connection, and the stored m_FloatValue otherwise. An owning node can substitute its own getter
 * at construction or through SetGetValueFunc.
 */
using System;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

namespace WorldBuilder.Nodes.IO
{
    public class FloatOutput : StringOutput
    {
        private float m_FloatValue;
        /// <summary>
        /// Setting stores m_FloatValue, but reading calls the current getter, so the stored number
        /// is returned only by the default getter when no valid link exists.
        /// </summary>
        public float FloatValue
        {
            get { return GetFloatValue(); }
            set { m_FloatValue = value; }
        }
        private Func<float> GetFloatValue;

        private float InternalGetFloatValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetFloat();
                }
            }

            return m_FloatValue;
        }

        /// <summary>
        /// StringOutput gets a null getter. Type is set to Float after the base constructor runs,
        /// replacing whatever type the base assigned.
        /// </summary>
        public FloatOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<float> getValue = null, bool canEdit = false, string displayName = "Decimal Number")
            : base(nodeTree, ownerGuid, outputGuid, null, canEdit, displayName)
        {
            if (getValue is not null)
            {
                GetFloatValue = getValue;
            }
            else
            {
                GetFloatValue = InternalGetFloatValue;
            }
            Type = NodeFactory.VarType.Float;
        }

        /// <summary>
        /// A null argument, the default, restores InternalGetFloatValue.
        /// </summary>
        public void SetGetValueFunc(Func<float> getValue = null)
        {
            if (getValue is not null)
            {
                GetFloatValue = getValue;
            }
            else
            {
                GetFloatValue = InternalGetFloatValue;
            }
        }
    }
}
