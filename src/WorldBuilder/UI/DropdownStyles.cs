/*
 * Flag set of dropdown looks, including a dropup variant and node editor and inspector variants.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available dropdown styles.
    /// </summary>
    [Flags]
    public enum DropdownStyles
    {
        /// <summary>
        /// None is the zero value. Default is its own bit (1), so it can be combined with other
        /// flags or left out.
        /// </summary>
        None                = 0,
        Default             = 1,
        Fancy               = 1 << 1,
        Dropup              = 1 << 2,
        NodeEditor          = 1 << 3,
        NodeEditorCentered  = 1 << 4,
        NodeEditorMargin    = 1 << 5,
        Inspector           = 1 << 6
    }
}
