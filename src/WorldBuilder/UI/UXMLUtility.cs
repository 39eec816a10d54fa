using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI {
    /// <summary>
    /// Left is Default | Fancy (value 3), so a HasFlag(Default) or HasFlag(Fancy) check is also
    /// true for Left. Check Left before either part when branching.
    /// </summary>
    [System.Flags]
    public enum ToggleStyles {
        /// <summary>
        /// None is 0, so HasFlag(None) is true for every value. Use == None to detect no style.
        /// </summary>
        None,

        /// <summary>
        /// Use the discription text as the text and use the color as an alpha value.
        /// </summary>
        Default = 1 << 0,

        /// <summary>
        /// Use the discription text as the text and use the color as an alpha value. 
        /// The toggle will be split into two parts with the left being only a text label and the right being the toggle.
        /// This also adds a second tint to the left part of the toggle.
        /// </summary>
        Fancy = 1 << 1,

        /// <summary>
        /// Use the discription text as a label on the left of the switch.
        /// </summary>
        Left = Default | Fancy,

    }

    public static class UIWindowElementNames {
        public const string HEADER = "header";
        public const string TITLE = "title";
        public const string CONTENT = "content";
        public const string FOOTER = "footer";
    }
    
    public static class UIWindowTransitions {
        public const string TopSideTransition = "top-side-transition";
        public const string BottomSideTransition = "bottom-side-transition";
        public const string LeftSideTransition = "left-side-transition";
        public const string RightSideTransition = "right-side-transition";
    }

    /// <summary>
    /// Bits 0 to 7 and bit 9 are assigned; bit 8 (256) is unused, and DarkenedBlockingLayer is 512.
    /// A new flag needs a power of two not yet taken, or it will overlap an existing style.
    /// </summary>
    [System.Flags]
    public enum WindowStyles {
        /// <summary>
        /// Default is 0, so HasFlag(Default) holds for any combination. It means "no extra styles"
        /// only when compared with ==.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Add padding to all sides of the contents of the window.
        /// </summary>
        Padding = 1 << 0,

        /// <summary>
        /// Add a header title bar to top of the window which includes the title, icon? and Exit button.
        /// </summary>
        Header = 1 << 1,

        /// <summary>
        /// Add a footer bar to bottom of the window.
        /// </summary>
        Footer = 1 << 2,

        /// <summary>
        /// Remove the added container that holds any content in the window.
        /// Useful if you need the contents to fill the entire page.
        /// </summary>
        NoContentContainer = 1 << 3,

        /// <summary>
        /// Windows are created with media ratio previews. This will make it so the layout is horizontal if the window is landscape.
        /// This will probably do nothing if there are no media ratio previews.
        /// </summary>
        Horizontal = 1 << 4,

        /// <summary>
        /// Set the window to be compact.
        /// This will make the window overall smaller, shorter text, smaller elements and remove description texts and other circumstantial elements.
        /// Only used with basic Simple Windows and Jumplist Windows.
        /// </summary>
        Compact = 1 << 5,

        /// <summary>
        /// Add padding to the header directly if a header exists.
        /// </summary>
        HeaderPadding = 1 << 6,

        /// <summary>
        /// Add padding to the footer directly if a footer exists.
        /// </summary>
        FotterPadding = 1 << 7,

        /// <summary>
        /// Add a full screen gray-ish layer behind the window while it's open.
        /// 
        /// This blocks all raycast hits to anything else behind it unless the hit is directly on any content in the window opened.
        /// It is recommended you add an outer padding (using margin) to make it known that's the case.
        /// </summary>
        DarkenedBlockingLayer = 1 << 9,

    }
}
