/*
 * A GenericSignal whose value is an ObjectIdentifierData and whose SignalType reports
 * SignalTypes.Object.
 */
using System;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class ObjectSignal : GenericSignal<ObjectIdentifierData>
    {
        public override SignalTypes SignalType => SignalTypes.Object;

        public ObjectSignal() : base()
        {
        }

        public ObjectSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
        }
    }
}
