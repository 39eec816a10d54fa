/*
 * Flag set of info box looks: a plain info style and colour roles from primary to error.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available info box styles.
    /// </summary>
    [Flags]
    public enum InfoBoxStyles
    {
        /// <summary>
        /// Default is zero, so it is the value with no look flag set.
        /// </summary>
        Default = 0,
        Info = 1,
        Primary = 1 << 1,
        Secondary = 1 << 2,
        Confirm = 1 << 3,
        Warning = 1 << 4,
        Error = 1 << 5
    }
}
