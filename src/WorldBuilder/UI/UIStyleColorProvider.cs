/*
 * Scene singleton that resolves colors defined as custom style properties on a UI document's root
 * element.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIStyleColorProvider : MonoBehaviour
    {
        public static UIStyleColorProvider Instance { get; private set; }

        [SerializeField]
        private UIDocument m_Document;

        /// <summary>
        /// The first instance to wake becomes Instance and later ones leave it unchanged; OnDestroy
        /// clears it only if it is still this one.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Looks the name up as a custom property in the root element's resolved style; if the root
        /// has no such property, white is returned.
        /// </summary>
        public Color GetColorFromStyleClass(string colorVarName)
        {
            Color foundColor;
            var property = new CustomStyleProperty<Color>(colorVarName);
            if (m_Document.rootVisualElement.customStyle.TryGetValue(property, out foundColor))
                return foundColor;
            
            return Color.white;
        }
    }
}
