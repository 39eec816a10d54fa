/*
 * Flag set of slider looks with zero for none and a single Default bit.
 */
using System;

namespace WorldBuilder.UI
{

    [Flags]
    public enum SliderStyles
    {
        None    = 0,
        Default = 1 << 0
    }
}
