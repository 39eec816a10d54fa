/*
 * Settings for one popup button; with its defaults it is a secondary "Cancel" button with no
 * action that closes the popup.
 */
using System;

namespace WorldBuilder.UI
{
    [Serializable]
    public class PopupButton
    {
        public Action onClick;
        public PopupButtonType type = PopupButtonType.Secondary;
        public string label = "Cancel";
        public bool onClickClosePopup = true;
    }
}
