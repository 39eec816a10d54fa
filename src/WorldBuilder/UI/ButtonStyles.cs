/*
 * Flag set of button looks that a caller combines with bitwise OR and passes to the button factory
 * methods. The flags cover colour role, size, margins, toolbar, menu and banner layouts, and icon
 * handling.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available ui button styles.
    /// </summary>
    [Flags]
    public enum ButtonStyles
    {
        /// <summary>
        /// Default is zero, so HasFlag(ButtonStyles.Default) is true for any value and cannot tell
        /// Default apart from other flags.
        /// </summary>
        Default                 = 0,
        Text                    = 1,
        Primary                 = 1 << 1,
        Secondary               = 1 << 2,
        Icon                    = 1 << 3,
        IconSolid               = 1 << 4,
        Small                   = 1 << 5,
        Medium                  = 1 << 6,
        Large                   = 1 << 7,
        Minimized               = 1 << 8,
        Confirm                 = 1 << 9,
        Warning                 = 1 << 10,
        Error                   = 1 << 11,
        MarginTop               = 1 << 12,
        MarginRight             = 1 << 13,
        MarginBottom            = 1 << 14,
        MarginLeft              = 1 << 15,
        /// <summary>
        /// Adding distinct single bits gives the same result as OR: MarginTop (4096) + MarginBottom
        /// (16384) = 20480. Testing HasFlag with this value needs both bits set.
        /// </summary>
        MarginTopAndBottom      = MarginTop + MarginBottom,
        MarginLeftAndRight      = MarginLeft + MarginRight,
        MarginTopHalf           = 1 << 16,
        MarginRightHalf         = 1 << 17,
        MarginBottomHalf        = 1 << 18,
        MarginLeftHalf          = 1 << 19,
        /// <summary>
        /// Same pattern as the full margins: MarginTopHalf (65536) + MarginBottomHalf (262144) =
        /// 327680.
        /// </summary>
        MarginTopAndBottomHalf  = MarginTopHalf + MarginBottomHalf,
        MarginLeftAndRightHalf  = MarginLeftHalf + MarginRightHalf,
        Toolbar                 = 1 << 20,
        Menu                    = 1 << 21,
        IconAndLabel            = 1 << 22,
        Banner                  = 1 << 23,
        BannerSquared           = 1 << 24,
        BannerSelectionEntry    = 1 << 25,
        IconCaptionSubCaption   = 1 << 26,
        DontApplySizeStyle      = 1 << 27,
        SmallMargin             = 1 << 29,
        /// <summary>
        /// 1 &lt;&lt; 30 is the highest shift that stays positive in the int that backs this enum;
        /// 1 &lt;&lt; 31 would set the sign bit.
        /// </summary>
        IconNoTint              = 1 << 30,
        
    }
}
