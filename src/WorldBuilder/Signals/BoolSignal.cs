/*
 * Boolean signal type; SignalConnector switches on its Boolean tag before casting a SignalBase to
 * BoolSignal and hooking its value-change event.
 */
using System;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class BoolSignal : GenericSignal<bool>
    {
        public override SignalTypes SignalType => SignalTypes.Boolean;
        
        public BoolSignal() : base()
        {
            
        }
        
        public BoolSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
            
        }
    }
}
