using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// The available popup button types.
    /// </summary>
    [Serializable]
    public enum PopupButtonType
    {
        /// <summary>
        /// Not flags. Values run from 0 (Primary) to 5 (Help) in order, so inserting a member
        /// shifts the stored numbers after it.
        /// </summary>
        Primary,
        Secondary,
        Confirm,
        Warning,
        Error,
        Help
    }
}
