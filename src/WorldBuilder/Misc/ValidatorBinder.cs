/*
 * Hooks validation onto UI Toolkit fields by adding or removing an invalid USS class after each
 * value change. The class is updated only on change events, so a field's initial value is not
 * checked until it first changes.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.Misc
{
    public static class ValidatorBinder
    {
        private const string TEXT_FIELD_INVALID_STYLE_NAME = "text-field-invalid";
        private const string TOGGLE_INVALID_STYLE_NAME = "toggle-invalid";

        /// <summary>
        /// validationFunc receives the new text; true clears the invalid class, and false adds it.
        /// </summary>
        public static void BindValidationToTextField(TextField textField, System.Func<string, bool> validationFunc)
        {
            textField.RegisterValueChangedCallback(changeEvent =>
            {
                if (validationFunc(changeEvent.newValue))
                {
                    textField.RemoveFromClassList(TEXT_FIELD_INVALID_STYLE_NAME);
                }
                else
                {
                    textField.AddToClassList(TEXT_FIELD_INVALID_STYLE_NAME);
                }
            });
        }

        /// <summary>
        /// value is the state the toggle must have to count as valid, checked by default; any other
        /// state adds the invalid class.
        /// </summary>
        public static void BindValidationToToggle(Toggle toggle, bool value = true)
        {
            toggle.RegisterValueChangedCallback(changeEvent =>
            {
                if (toggle.value == value)
                {
                    toggle.RemoveFromClassList(TOGGLE_INVALID_STYLE_NAME);
                }
                else
                {
                    toggle.AddToClassList(TOGGLE_INVALID_STYLE_NAME);
                }
            });
        }
    }
}
