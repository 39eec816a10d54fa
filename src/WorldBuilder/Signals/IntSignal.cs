/*
 * Int signal type whose Int tag lets SignalConnector cast a resolved SignalBase to IntSignal and
 * route integer values to it.
 */
using System;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class IntSignal : GenericSignal<int>
    {
        public override SignalTypes SignalType => SignalTypes.Int;
        
        public IntSignal() : base()
        {
            
        }
        
        public IntSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
            
        }
    }
}
