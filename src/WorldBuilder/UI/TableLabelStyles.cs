/*
 * Flag set of table header label looks with zero for none and a single Default bit.
 */
using System;

namespace WorldBuilder.UI
{

    [Flags]
    public enum TableLabelStyles
    {
        None    = 0,
        Default = 1
    }
}
