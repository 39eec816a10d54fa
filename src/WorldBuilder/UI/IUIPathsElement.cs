/*
 * Contract for a path picker element that keeps a list of paths together with its root and text
 * field.
 */
using System.Collections.Generic;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIPathsElement
    {

        VisualElement Root { get; }
        TextField TextField { get; }

        List<string> Paths { get; }

        /// <summary>
        /// The setters replace the paths, root element and text field that the element uses.
        /// </summary>
        void SetPaths(List<string> paths);

        void SetRoot(VisualElement root);

        void SetTextField(TextField textField);

    }
}
