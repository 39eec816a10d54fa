/*
 * A color field: its root element and button, get and set color, and color picker placement.
 */
using UnityEngine;
using UnityEngine.UIElements;

public interface IUIColorField
{
    VisualElement Root { get; }
    Button Button { get; }

    void ChangeColor(Color color);
    Color GetColor();
    void SetColorPickerWindowOffset(Vector2 offset);
    void SetColorPickerParent(VisualElement parent);
    void ResetColorPickerParent();
}
