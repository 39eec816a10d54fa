/*
 * Selects a set of GameObjects or clears the selection, optionally without the change callback.
 */
using UnityEngine;

namespace WorldBuilder.Editor
{
    public interface IWorldEditor
    {
        void SelectObjects(GameObject[] objects);
        void DeselectAll(bool invokeChangedCallback = true);
    }
}
