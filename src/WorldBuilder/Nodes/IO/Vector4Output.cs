/*
 * Provides a four-component vector output read through a swappable delegate, defaulting to a
 * connected linked input's GetVector4 or the stored vector. Assigning the value mirrors it into
 * the text field when one exists, and ParseValue converts text such as "(1, 2, 3, 0.5)" back into
 * the stored vector.
 */
namespace WorldBuilder.Nodes.IO
{
	using System;
	using System.Globalization;
	using UnityEngine;
	using UnityEngine.UIElements;

	public class Vector4Output : StringOutput
    {
        private Vector4 m_Vector4Value;
        private Func<Vector4> GetVector4Value;
        public Vector4 Vector4Value
        {
            get { return GetVector4Value(); }
            // Within this class only this setter writes the text field; values coming from a
            // delegate or a link leave it unchanged.
            set
            {
                m_Vector4Value = value;
                if (m_TextField != null)
                    m_TextField.value = m_Vector4Value.ToString();
            }
        }

        /// <summary>
        /// A connected linked input wins over the stored vector; a linked input without a
        /// connection falls back to m_Vector4Value.
        /// </summary>
        private Vector4 InternalGetVector4Value()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                var linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetVector4();
                }
            }

            return m_Vector4Value;
        }
        public Vector4Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector4> getValue = null, bool canEdit = false, string displayName = "Vector 4") : base(nodeTree, ownerGuid, outputGuid, null, canEdit, displayName)
        {
            if (getValue != null)
            {
                GetVector4Value = getValue;
            }
            else
            {
                GetVector4Value = InternalGetVector4Value;
            }

            // Seeds the stored vector from the getter; with the default getter and
            // LinkedInputReference still INVALID_GUID from the base constructor, this is the zero
            // vector.
            m_Vector4Value = GetVector4Value();
            Type = NodeFactory.VarType.Vector4;
        }

        public void SetGetValueFunc(Func<Vector4> getValue = null)
        {
            if (getValue != null)
            {
                GetVector4Value = getValue;
            }
            else
            {
                GetVector4Value = InternalGetVector4Value;
            }
        }

        /// <summary>
        /// Strips outer parentheses, splits on commas and requires exactly four parts: "(1, 2, 3,
        /// 0.5)" stores (1, 2, 3, 0.5), while "(1, 2, 3)" returns false. The trimmed text is stored
        /// as the string value even when parsing then fails.
        /// </summary>
        private bool ParseValue(string valueString)
		{
			StringValue = valueString.Trim(new char[] { '(', ')' });
			var stringSplit = StringValue.Split(',');
			if (stringSplit.Length != 4)
				return false;
			for (int i = 0; i < stringSplit.Length; i++)
			{
				stringSplit[i] = stringSplit[i].Trim(' ');
			}
			// Parsing runs under the invariant culture so '.' is the decimal separator and cannot
			// clash with the comma delimiters; the caller's culture is restored straight
			// afterwards.
			CultureInfo previousCulture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The non-short-circuit & evaluates every TryParse, so all four out variables are
			// definitely assigned.
			bool parsed = Single.TryParse(stringSplit[0], out float vec4x)
				& Single.TryParse(stringSplit[1], out float vec4y)
				& Single.TryParse(stringSplit[2], out float vec4z)
				& Single.TryParse(stringSplit[3], out float vec4w);
			CultureInfo.CurrentCulture = previousCulture;
			if (!parsed)
				return false;

			m_Vector4Value = new Vector4(vec4x, vec4y, vec4z, vec4w);
			return true;
		}


	}
}
