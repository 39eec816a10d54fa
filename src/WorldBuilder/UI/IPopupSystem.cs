using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Plain methods take display text, and the "Localized" variants take keys.
    /// InvalidInputPopupTitleLocalizationKey yields a key, as its name says, so pass it where keys
    /// are expected, such as ShowOkPopupLocalized. ShowEmptyPopup is the only method that returns
    /// the popup's element, and its buttons come from the caller. ShowYesNoPopup takes both the yes
    /// and the no callback.
    /// </summary>
    public interface IPopupSystem
    {
        /// <summary>
        /// Return the oppropriate title for invalid inputs in the selected language
        /// </summary>
        string InvalidInputPopupTitleLocalizationKey { get; }


        /// <summary>
        /// Show a popup with an ok button.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        void ShowOkPopup(string title, string text);


        /// <summary>
        /// Show a popup with an ok button with localized title and text.
        /// </summary>
        /// <param name="titleKey"></param>
        /// <param name="textKey"></param>
        void ShowOkPopupLocalized(string titleKey, string textKey);


        /// <summary>
        /// Show a popup with `Ok` button indicating a given value is invalid.
        /// </summary>
        /// <param name="valueName"></param>
        void ShowInvalidInputPopup(string valueName);


        /// <summary>
        /// Show error popup.
        /// </summary>
        /// <param name="text"></param>
        void ShowErrorPopup(string text);


        /// <summary>
        /// Show an empty popup with custom buttons.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="buttons"></param>
        /// <param name="onClose"></param>
        VisualElement ShowEmptyPopup(string title, PopupButton[] buttons, string text = "", Action onClose = null);


        /// <summary>
        /// Show a yes/no popup.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="onYes"></param>
        /// <param name="onNo"></param>
        void ShowYesNoPopup(string title, string text, Action onYes, Action onNo);


        /// <summary>
        /// Get a popup button by its given name.
        /// </summary>
        /// <param name="buttonName"></param>
        /// <returns></returns>
        Button GetButton(string buttonName);
    }
}
