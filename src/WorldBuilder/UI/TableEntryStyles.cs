/*
 * Flag set of table row looks, including a draggable variant and options without padding or cell
 * margins.
 */
using System;

namespace WorldBuilder.UI
{

    [Flags]
    public enum TableEntryStyles
    {
        None            = 0,
        Default         = 1,
        DraggableTable  = 1 << 1,
        NoPadding       = 1 << 2,
        NoCellMargin    = 1 << 3
    }
}
