/*
 * Animates a processing icon for a window's button, given a finished check and callback.
 */
using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins.UI
{
    public interface IUIAnimator
    {
        void AnimateProcessingIcon(VisualElement window, Button button, Func<bool> isFinished, Action onFinished);
    }
}
