/*
 * Flag set of scroll view looks: zero for none, Default, and a framed variant.
 */
using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    [Flags]
    public enum ScrollViewStyles
    {
        None = 0,
        Default = 1 << 0,
        Framed = 1 << 1
    }
}
