/*
 * Exposes the button bar element of the create-project screen for other code to fill.
 */
using UnityEngine;
using UnityEngine.UIElements;


namespace WorldBuilder.UI
{
    public interface IUICreateProjectScreenController
    {

        VisualElement ButtonBar { get; }

    }
}
