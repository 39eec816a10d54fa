/*
 * Flag set of container layout options: padding, margin and border per side, plus centering and
 * horizontal direction. Combined members bundle all four sides of a group.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available ui container styles.
    /// </summary>
    [Flags]
    public enum ContainerStyles
    {
        Default             = 0,
        PaddingTop          = 1,
        PaddingRight        = 1 << 1,
        PaddingBottom       = 1 << 2,
        PaddingLeft         = 1 << 3,
        /// <summary>
        /// 1 + 2 + 4 + 8 = 15, the low four bits, so HasFlag(Padding) requires every side bit and
        /// not just one.
        /// </summary>
        Padding             = PaddingTop + PaddingRight + PaddingBottom + PaddingLeft,
        MarginTop           = 1 << 4,
        MarginRight         = 1 << 5,
        MarginBottom        = 1 << 6,
        MarginLeft          = 1 << 7,
        /// <summary>
        /// 16 + 32 + 64 + 128 = 240. These are the four side bits shifted four places above the
        /// padding bits.
        /// </summary>
        Margin              = MarginTop + MarginRight + MarginBottom + MarginLeft,
        BorderTop           = 1 << 8,
        BorderRight         = 1 << 9,
        BorderBottom        = 1 << 10,
        BorderLeft          = 1 << 11,
        /// <summary>
        /// 256 + 512 + 1024 + 2048 = 3840, taking bits 8 to 11.
        /// </summary>
        Border              = BorderTop + BorderRight + BorderBottom + BorderLeft,
        Centered            = 1 << 12,
        Horizontal          = 1 << 13,
        CenteredBothAxes    = 1 << 14,
    }
}
