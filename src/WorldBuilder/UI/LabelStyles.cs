/*
 * Flag set of label looks for titles, plain and fancy labels, medium text and the node editor.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available ui label styles.
    /// </summary>
    [Flags]
    public enum LabelStyles
    {
        /// <summary>
        /// None is the zero value, and Default is bit 0, so Default can be present or absent like
        /// any other flag.
        /// </summary>
        None                = 0,
        Default             = 1 << 0,
        WindowTitle         = 1 << 1,
        SectionTitle        = 1 << 2,
        Label               = 1 << 3,
        LabelFancy          = 1 << 5,
        MediumSizeText      = 1 << 6,
        NodeEditor          = 1 << 7
    }
}
