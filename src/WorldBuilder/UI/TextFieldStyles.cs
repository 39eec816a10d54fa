/*
 * Flag set of text field looks and input kinds such as not-empty, email, password and folder name,
 * with inspector and node editor variants.
 */
using System;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Available ui text field styles.
    /// </summary>
    [Flags]
    public enum TextFieldStyles
    {
        /// <summary>
        /// None is zero and Default is bit 0, so a field can have flags such as Password without
        /// the Default bit.
        /// </summary>
        None                = 0,
        Default             = 1,
        Fancy               = 1 << 1,
        NotEmpty            = 1 << 2,
        Email               = 1 << 3,
        Password            = 1 << 4,
        Inspector           = 1 << 5,
        NoBorder            = 1 << 6,
        NoMargin            = 1 << 7,
        NodeEditor          = 1 << 8,
        NodeEditorMargin    = 1 << 9,
        FolderName          = 1 << 10
    }
}
