/*
 * String signal type whose String tag lets SignalConnector cast a resolved SignalBase to
 * StringSignal and route text values to it.
 */
using System;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class StringSignal : GenericSignal<string>
    {
        public override SignalTypes SignalType => SignalTypes.String;
        
        public StringSignal() : base()
        {
            
        }
        
        public StringSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
            
        }
    }
}
