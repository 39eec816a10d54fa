/*
 * Flag set of signal value kinds with one bit per kind, so kinds can be ORed together, and Unknown
 * is zero with no bit set.
 */
using System;

namespace WorldBuilder.Signals
{
    [Flags]
    [Serializable]
    public enum SignalTypes
    {
        Unknown,
        Boolean = 1 << 0,
        Int     = 1 << 1,
        Float   = 1 << 2,
        String  = 1 << 3,
        Object  = 1 << 4
    }
}
