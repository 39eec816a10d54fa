using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Show takes the colour to start from. SetExternalColorField links an IUIColorField, and
    /// SetParent and SetWindowOffset control where the picker is placed.
    /// </summary>
    public interface IUIColorPicker
    {
        /// <summary>
        /// Show the color picker
        /// </summary>
        /// <param name="color"></param>
        void Show(Color startColor);


        /// <summary>
        /// Set an external color field value.
        /// </summary>
        /// <param name="colorField"></param>
        void SetExternalColorField(IUIColorField colorField);


        /// <summary>
        /// Set an offset for the color picker.
        /// </summary>
        /// <param name="offset"></param>
        void SetWindowOffset(Vector2 offset);


        /// <summary>
        /// Set a new parent for the color picker.
        /// </summary>
        /// <param name="newParent"></param>
        void SetParent(VisualElement newParent);
    }
}
