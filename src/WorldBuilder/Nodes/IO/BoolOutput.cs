/*
 * Defines a boolean output connector that reads its value through a delegate the owner can swap.
 * The default delegate, InternalGetBoolValue, returns the linked input's bool when that input
 * reports a valid connection. Otherwise it returns the value stored through BoolValue. An owning
 * node can supply its own getter in the constructor or later through SetGetValueFunc.
 */
using System;
using System.Collections.Generic;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes.IO
{
    public class BoolOutput : OutputBase
    {
        public const string CLASS_OUTPUTCONNECTOR_ENUM = "outputconnector_enum";

        private DropdownField m_Enum;

        private bool m_CanEditValue;
        private bool m_BoolValue;

        private List<string> m_Labels;

        /// <summary>
        /// Reads go through GetBoolValue, but writes only store m_BoolValue. A written value is
        /// read back only while the default delegate is in place and no valid linked input
        /// overrides it.
        /// </summary>
        public bool BoolValue
        {
            get { return GetBoolValue(); }
            set { m_BoolValue = value; }
        }
        private Func<bool> GetBoolValue;

        private bool InternalGetBoolValue()
        {
            // INVALID_GUID marks an output with no linked input. If a linked input reports a valid
            // connection, its GetBool result wins over m_BoolValue.
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetBool();
                }
            }

            return m_BoolValue;
        }

        public BoolOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, 
            Func<bool> getValue, bool canEditValue = false, string displayName = "Boolean")
            : base(nodeTree, ownerGuid, outputGuid, "Boolean", NodeFactory.VarType.Bool, NodeBase.SYMBOL_CIRCLE_FILLED)
        {
            m_Labels = new List<string> { "False", "True" };

            if (getValue is not null)
            {
                GetBoolValue = getValue;
            }
            else
            {
                GetBoolValue = InternalGetBoolValue;
            }

            m_CanEditValue = canEditValue;

            // The base receives the fixed name "Boolean", and the caller's displayName replaces it
            // here after the base constructor has run.
            m_DisplayName = displayName;
        }

        /// <summary>
        /// Passing null, the default, restores InternalGetBoolValue.
        /// </summary>
        public void SetGetValueFunc(Func<bool> getValue = null)
        {
            if (getValue is not null)
            {
                GetBoolValue = getValue;
            }
            else
            {
                GetBoolValue = InternalGetBoolValue;
            }
        }
    }
}
