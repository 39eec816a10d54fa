using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available ui icon styles.
    /// </summary>
    [Flags]
    public enum IconStyles
    {
        /// <summary>
        /// Default is 0, so HasFlag(Default) is true for every value.
        /// </summary>
        Default = 0,
        Primary = 1,
        Secondary = 1 << 1,
        Confirm = 1 << 2,
        Warning = 1 << 3,
        Error = 1 << 4
    }
}
