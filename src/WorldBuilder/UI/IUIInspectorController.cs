/*
 * Accepts DataComponentInspectorViewBase instances so the inspector controller can hold registered
 * views.
 */
using WorldBuilder.Core.Components.Inspectors;

namespace WorldBuilder.UI
{

    public interface IUIInspectorController
    {

        void RegisterInspectorView(DataComponentInspectorViewBase inspectorView);

    }
}
