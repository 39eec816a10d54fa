/*
 * Exposes the export page's container for export buttons and an event named for UI rebuilds.
 */
using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public interface IUIExportPageController
    {

        event Action OnRebuildUI;

        VisualElement ExportButtonsContainer { get; }

    }
}
