/*
 * Provides an integer node output whose value comes from a supplied delegate or, by default, from
 * a connected linked input's GetInt or the stored number. It passes null as the string getter to
 * StringOutput and then retypes itself as Int.
 */
namespace WorldBuilder.Nodes.IO
{
    using System;
    using UnityEngine.UIElements;

    public class IntOutput : StringOutput
    {
        private int m_IntValue;
        private Func<int> GetIntValue;
        public int IntValue
        {
            get { return GetIntValue(); }
            set { m_IntValue = value; }
        }

		/// <summary>
		/// A connected linked input wins over the stored value; a linked input without a connection
		/// falls back to m_IntValue.
		/// </summary>
		private int InternalGetIntValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                var linkedInput = NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetInt();
                }
            }

            return m_IntValue;
        }

	    public IntOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<int> getValue, bool canEdit = false, string displayName = "Number") : base(nodeTree, ownerGuid, outputGuid, null, canEdit, displayName)
        {
            if (getValue != null)
            {
                GetIntValue = getValue;
            }
			else
            {
                GetIntValue = InternalGetIntValue;
            }

            Type = NodeFactory.VarType.Int;
        }
        
       
        /// <summary>
        /// Passing null restores the default getter, so link forwarding and the stored value apply
        /// again.
        /// </summary>
        public void SetGetValueFunc(Func<int> getValue = null)
        {
            if (getValue != null)
            {
                GetIntValue = getValue;
            }
            else
            {
                GetIntValue = InternalGetIntValue;
            }
        }
    }
}
