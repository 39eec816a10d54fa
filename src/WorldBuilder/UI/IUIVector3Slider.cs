/*
 * Groups three sliders for the X, Y and Z components under one root element.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIVector3Slider
    {

        Slider X { get; }
        Slider Y { get; }
        Slider Z { get; }
        VisualElement Root { get; }

    }
}
