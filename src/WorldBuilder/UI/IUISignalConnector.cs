/*
 * Exposes the root VisualElement of a signal connector widget.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUISignalConnector
    {

        VisualElement Root { get; }

    }
}
