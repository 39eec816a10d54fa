/*
 * Provides a two-component vector output read through a swappable delegate, defaulting to a
 * connected linked input's GetVector2 or the stored vector. Assigning the value also writes it
 * into the text field when one exists, and ParseValue turns text such as "(1.5, 2)" back into the
 * stored vector.
 */
namespace WorldBuilder.Nodes.IO
{
	using System;
	using System.Globalization;
	using UnityEngine;
	using UnityEngine.UIElements;

	public class Vector2Output : StringOutput
	{
		private Vector2 m_Vector2Value;
		private Func<Vector2> GetVector2Value;
		public Vector2 Vector2Value
		{
			get { return GetVector2Value(); }
			// Within this class only this setter writes the text field; values supplied by a
			// delegate or a link do not update it.
			set
			{
				m_Vector2Value = value;
				if (m_TextField != null)
                    m_TextField.value = m_Vector2Value.ToString();
            }
		}

		private Vector2 InternalGetVector2Value()
		{
			if (LinkedInputReference != NodeTree.INVALID_GUID)
			{
				var linkedInput = m_NodeTree.FindInput(LinkedInputReference);
				if (linkedInput.HasValidConnection())
				{
					return linkedInput.GetVector2();
				}
			}

			return m_Vector2Value;
		}
		
      
		public Vector2Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector2> getValue, bool canEdit = false, string displayName = "Vector 2") : base(nodeTree, ownerGuid, outputGuid, null, canEdit, displayName)
        {
            if (getValue != null)
            {
                GetVector2Value = getValue;
            }
            else
            {
                GetVector2Value = InternalGetVector2Value;
            }

            Type = NodeFactory.VarType.Vector2;
        }

        public void SetGetValueFunc(Func<Vector2> getValue = null)
        {
            if (getValue != null)
            {
                GetVector2Value = getValue;
            }
            else
            {
                GetVector2Value = InternalGetVector2Value;
            }
        }

        /// <summary>
        /// Strips outer parentheses, splits on commas and requires exactly two parts: "(1.5, 2)"
        /// gives "1.5" and "2" and stores (1.5, 2), while "(1, 2, 3)" returns false. The trimmed
        /// text is stored as the string value before any check.
        /// </summary>
        private bool ParseValue(string valueString)
		{
			StringValue = valueString.Trim(new char[] { '(', ')' });
			var stringSplit = StringValue.Split(',');
			if(stringSplit.Length != 2)
				return false;
			for(int i = 0; i < stringSplit.Length; i++)
			{
				stringSplit[i] = stringSplit[i].Trim(' ');
			}
			// The invariant culture makes '.' the decimal separator, keeping it distinct from the
			// ',' that separates components; the previous culture is restored right after parsing.
			CultureInfo previousCulture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The non-short-circuit & runs both parses, so both out variables are definitely
			// assigned whatever the first result.
			bool parsed = Single.TryParse(stringSplit[0], out float vec2x)
				& Single.TryParse(stringSplit[1], out float vec2y);
			CultureInfo.CurrentCulture = previousCulture;
			if(!parsed)
				return false;

			m_Vector2Value = new Vector2(vec2x, vec2y);

			m_TextBackground.style.backgroundColor = m_TextDefaultColor;
			return true;
		}

	}
}
