using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.Projects;

namespace WorldBuilder.UI
{
    public interface IUICreateProjectScreenController
    {

        VisualElement ButtonBar { get; }

    }
}
