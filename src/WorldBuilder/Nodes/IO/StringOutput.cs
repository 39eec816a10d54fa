/*
 * Holds a text value for an output connector and serves as the base of the typed outputs, which
 * inherit its text field, colours and edit flag. Reads use a swappable delegate: a supplied
 * getter, or the default one that forwards a connected linked input's GetString and otherwise
 * returns the stored text.
 */
namespace WorldBuilder.Nodes.IO
{
    using System;
    using UnityEngine;
    using UnityEngine.UIElements;

    public class StringOutput : OutputBase
    {
        private const string CLASS_OUTPUTCONNECTOR_TEXT = "outputconnector-text-field";
        protected TextField m_TextField;
        private string m_StringValue;
        private Func<string> GetStringValue;
        public string StringValue
        {
            // Assigning stores the text, but reading runs the delegate, so with a custom getter
            // the assigned value is not what StringValue returns.
            get { return GetStringValue(); }
            set { m_StringValue = value; }
        }
        protected StyleColor m_TextDefaultColor;
        /// <summary>
        /// Each channel is divided by 256, e.g. 251 / 256 is about 0.98.
        /// </summary>
        protected StyleColor TextWarningColor { get { return new Color(251 / 256f, 176 / 256f, 176 / 256f); } }
        protected VisualElement m_TextBackground;
        protected bool m_CanEditValue;

        public virtual TextField TextField { get { return m_TextField; } }

        public StringOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<string> getValue, bool canEditValue = false, string displayName = "Text") : base(nodeTree, ownerGuid, outputGuid,  displayName, NodeFactory.VarType.String, NodeBase.SYMBOL_CIRCLE_FILLED)
        {
            if (getValue != null)
            {
                GetStringValue = getValue;
            }
            else
            {
                GetStringValue = InternalGetStringValue;
            }

            m_CanEditValue = canEditValue;
        }

        /// <summary>
        /// Passing null restores InternalGetStringValue as the getter.
        /// </summary>
        public void SetGetValueFunc(Func<string> getValue = null)
        {
            if (getValue != null)
            {
                GetStringValue = getValue;
            }
            else
            {
                GetStringValue = InternalGetStringValue;
            }
        }

        private string InternalGetStringValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                var linkedInput = NodeTree.FindInput(LinkedInputReference);
                // A linked input that exists but has no connection falls through to the stored
                // text.
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetString();
                }
            }

            return m_StringValue;
        }
    }
}
