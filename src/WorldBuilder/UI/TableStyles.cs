/*
 * Flag set of table looks: Default, entries only, and hidden scrollbars.
 */
using System;

namespace WorldBuilder.UI
{

    [Flags]
    public enum TableStyles
    {
        None                = 0,
        Default             = 1,
        OnlyEntries         = 1 << 1,
        HiddenScrollbars    = 1 << 2
    }
}
