/*
 * Provides a three-component vector output read through a swappable delegate, defaulting to a
 * connected linked input's GetVector3 or the stored vector. Assigning the value mirrors it into
 * the text field when one exists, and ParseValue converts text such as "(1, 2.5, -3)" back into
 * the stored vector.
 */
namespace WorldBuilder.Nodes.IO
{
	using System;
	using System.Globalization;
	using UnityEngine;
	using UnityEngine.UIElements;

	public class Vector3Output : StringOutput
    {
		private Vector3 m_Vector3Value;
		private Func<Vector3> GetVector3Value;
		public Vector3 Vector3Value
		{
			get { return GetVector3Value(); }
			// Within this class only this setter writes the text field; values coming from a
			// delegate or a link leave it unchanged.
			set
			{
				m_Vector3Value = value;
				if (m_TextField != null)
					m_TextField.value = m_Vector3Value.ToString();
			}
		}

		private Vector3 InternalGetVector3Value()
		{
			if (LinkedInputReference != NodeTree.INVALID_GUID)
			{
				var linkedInput = m_NodeTree.FindInput(LinkedInputReference);
				if (linkedInput.HasValidConnection())
				{
					return linkedInput.GetVector3();
				}
			}

			return m_Vector3Value;
		}
		public Vector3Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector3> getValue = null, bool canEdit = false, string displayName = "Vector 3") : base(nodeTree, ownerGuid, outputGuid, null, canEdit, displayName)
        {
            if (getValue != null)
            {
                GetVector3Value = getValue;
            }
            else
            {
                GetVector3Value = InternalGetVector3Value;
            }

            // Seeds the stored vector from the getter; with the default getter and
            // LinkedInputReference still INVALID_GUID from the base constructor, this is the zero
            // vector.
            m_Vector3Value = GetVector3Value();
            Type = NodeFactory.VarType.Vector3;
        }

        public void SetGetValueFunc(Func<Vector3> getValue = null)
        {
            if (getValue != null)
            {
                GetVector3Value = getValue;
            }
            else
            {
                GetVector3Value = InternalGetVector3Value;
            }
        }

        /// <summary>
        /// Strips outer parentheses, splits on commas and requires exactly three parts: "(1, 2.5,
        /// -3)" stores (1, 2.5, -3), while "(1, 2)" returns false. The trimmed text is stored as
        /// the string value even when parsing then fails.
        /// </summary>
        private bool ParseValue(string valueString)
		{
			StringValue = valueString.Trim(new char[] { '(', ')' });
			var stringSplit = StringValue.Split(',');
			if (stringSplit.Length != 3)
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
			// The non-short-circuit & evaluates every TryParse, so all three out variables are
			// definitely assigned.
			bool parsed = Single.TryParse(stringSplit[0], out float vec3x)
				& Single.TryParse(stringSplit[1], out float vec3y)
				& Single.TryParse(stringSplit[2], out float vec3z);
			CultureInfo.CurrentCulture = previousCulture;
			if (!parsed)
				return false;

			m_Vector3Value = new Vector3(vec3x, vec3y, vec3z);
			return true;
		}
    }
}
