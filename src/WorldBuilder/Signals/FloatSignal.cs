/*
 * Float signal type whose Float tag lets SignalConnector cast a resolved SignalBase to FloatSignal
 * and route float values to it.
 */
using System;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class FloatSignal : GenericSignal<float>
    {
        public override SignalTypes SignalType => SignalTypes.Float;
        
        public FloatSignal() : base()
        {
            
        }
        
        public FloatSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
            
        }
    }
}
