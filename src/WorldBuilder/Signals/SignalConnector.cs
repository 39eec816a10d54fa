/*
 * Links a component to signals by Guid. Only the incoming and outgoing Guid sets are serialized,
 * and Setup resolves them through SignalsManager.Instance into live links. Outgoing signals are
 * sorted into per-type lists that the Set methods write to. Each incoming signal gets a private
 * forwarder on its value-change event, which re-raises the change through the public Incoming
 * events. The typed lists and subscriptions are not serialized, so Setup has to run after loading,
 * once the manager holds the signals; Add and Remove keep the Guid sets and the live links in
 * step.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
    [Serializable]
    public class SignalConnector
    {
        /// <summary>
        /// Guids are stored as strings and parsed back with Guid.Parse during Setup, which throws
        /// on a malformed entry; as sets, they hold each Guid at most once.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IncomingSignalGuids")] private HashSet<string> m_IncomingSignalGuids =
            new HashSet<string>();
        [Newtonsoft.Json.JsonProperty("OutgoingSignalGuids")] private HashSet<string> m_OutgoingSignalGuids =
            new HashSet<string>();
        [Newtonsoft.Json.JsonIgnore] public HashSet<string> IncomingSignalGuids => m_IncomingSignalGuids;

        [Newtonsoft.Json.JsonIgnore] public HashSet<string> OutgoingSignalGuids => m_OutgoingSignalGuids;
        
        /// <summary>
        /// Stored and exposed only; nothing in this class checks added signals against these types.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AllowedIncomingTypes")] private SignalTypes m_AllowedIncomingTypes;
        [Newtonsoft.Json.JsonProperty("AllowedOutgoingTypes")] private SignalTypes m_AllowedOutgoingTypes;
        [Newtonsoft.Json.JsonIgnore] public SignalTypes AllowedIncomingTypes => m_AllowedIncomingTypes;

        [Newtonsoft.Json.JsonIgnore] public SignalTypes AllowedOutgoingTypes => m_AllowedOutgoingTypes;
        
        /// <summary>
        /// Json.NET skips private fields without JsonProperty, so these lists start empty after
        /// loading and are filled by SetupOutgoing.
        /// </summary>
        private List<BoolSignal> m_OutgoingBooleanSignals = new List<BoolSignal>();
        private List<IntSignal> m_OutgoingIntSignals = new List<IntSignal>();
        private List<FloatSignal> m_OutgoingFloatSignals = new List<FloatSignal>();
        private List<StringSignal> m_OutgoingStringSignals = new List<StringSignal>();
        private List<ObjectSignal> m_OutgoingObjectSignals = new List<ObjectSignal>();
        
        /// <summary>
        /// Each event receives the old and the new value, passed on from the source signal's
        /// value-change event.
        /// </summary>
        public event Action<bool, bool> IncomingBoolActions;
        public event Action<int, int> IncomingIntActions;
        public event Action<float, float> IncomingFloatActions;
        public event Action<string, string> IncomingStringActions;
        public event Action<ObjectIdentifierData, ObjectIdentifierData> IncomingObjectActions;

        public SignalConnector()
        {
            
        }

        /// <summary>
        /// If outgoingTypes is omitted, the outgoing allowance is Unknown.
        /// </summary>
        public SignalConnector(SignalTypes incomingTypes, SignalTypes outgoingTypes = SignalTypes.Unknown)
        {
            m_AllowedIncomingTypes = incomingTypes;
            m_AllowedOutgoingTypes = outgoingTypes;
        }
        public void Setup()
        {
            // Incoming first, then outgoing; both look signals up by Guid, so signals the manager
            // lacks at this point are skipped until Setup runs again.
            SetupIncoming();
            SetupOutgoing();
        }

        /// <summary>
        /// With setAll, a bool also reaches the other outgoing types: true gives int 1, float 1 and
        /// the string "True" from bool.ToString. The nested calls pass false so they do not convert
        /// back again, which would otherwise recurse without end.
        /// </summary>
        public void SetBool(bool value, bool setAll = true)
        {
            foreach (var signal in m_OutgoingBooleanSignals)
            {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                SetInt(value? 1 : 0, false);
                SetFloat(value ? 1 : 0, false);
                SetString(value.ToString(), false);
            }
        }
        
        public void SetInt(int value, bool setAll = true)
        {
            foreach (var signal in m_OutgoingIntSignals)
            {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // Only exactly 1 counts as true, so 2 or -1 set bool signals to false.
                SetBool(value == 1, false);
                SetFloat(value, false);
                SetString(value.ToString(), false);
            }
        }
        
        public void SetFloat(float value, bool setAll = true)
        {
            foreach (var signal in m_OutgoingFloatSignals)
            {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // A float is true only when exactly 1; the int cast drops the fraction toward
                // zero, so 2.7 gives 2 and -2.7 gives -2.
                SetBool(value == 1, false);
                SetInt((int)value, false);
                SetString(value.ToString(), false);
            }
        }
        
        public void SetString(string value, bool setAll = true)
        {
            foreach (var signal in m_OutgoingStringSignals)
            {
                signal.ChangeValue(value);
            }

            if (setAll)
            {
                // Each parse is tried on its own, so one string can reach several types: "1" sets
                // int 1 and float 1 but no bool, "1e3" only float 1000, "true" in any case only
                // bool, and text like "open" reaches only string signals.
                if (bool.TryParse(value, out var boolValue))
                {
                    SetBool(boolValue, false);
                }
                if (int.TryParse(value, out var intValue))
                {
                    SetInt(intValue, false);
                }
                if (float.TryParse(value, out var floatValue))
                {
                    SetFloat(floatValue, false);
                }
            }
        }
        
        /// <summary>
        /// Objects have no conversion to other types, so only object signals change.
        /// </summary>
        public void SetObject(ObjectIdentifierData obj)
        {
            foreach (var signal in m_OutgoingObjectSignals)
            {
                signal.ChangeValue(obj);
            }
        }
        
        /// <summary>
        /// A Guid already in the set returns early, so repeat calls neither duplicate nor
        /// resubscribe. The Guid is kept even if the manager does not know it yet, and Setup tries
        /// it again later.
        /// </summary>
        public void AddIncoming(Guid id)
        {
            string idAsString = id.ToString();
            if (m_IncomingSignalGuids.Contains(idAsString))
            {
                return;
            }
                
            m_IncomingSignalGuids.Add(idAsString);
            AddIncomingSignalFromGuid(id);
        }

        public void AddOutgoing(Guid id)
        {
            string idAsString = id.ToString();
            if (m_OutgoingSignalGuids.Contains(idAsString))
            {
                return;
            }
                
            m_OutgoingSignalGuids.Add(idAsString);
            AddOutgoingSignalFromGuid(id);
        }

        /// <summary>
        /// The Guid is dropped whether or not it was present; unhooking happens only if the manager
        /// still finds the signal.
        /// </summary>
        public void RemoveIncoming(Guid id)
        {
            string idAsString = id.ToString();
            m_IncomingSignalGuids.Remove(idAsString);
            RemoveIncomingSignalFromGuid(id);
        }

        public void RemoveOutgoing(Guid id)
        {
            string idAsString = id.ToString();
            m_OutgoingSignalGuids.Remove(idAsString);
            RemoveOutgoingSignalFromGuid(id);
        }
        
        /// <summary>
        /// True when at least one stored Guid parses and still resolves in the manager; stale or
        /// malformed entries are passed over, not thrown on. The empty check only returns early.
        /// </summary>
        public bool IsConnectedToValidIncomingSignal()
        {
            if (m_IncomingSignalGuids.Count == 0)
            {
                return false;
            }

            foreach (var id in m_IncomingSignalGuids)
            {
                if (Guid.TryParse(id, out var guid) && SignalsManager.Instance.GetValueByGuid(guid) != null)
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsConnectedToValidOutgoingSignal()
        {
            if (m_OutgoingSignalGuids.Count == 0)
            {
                return false;
            }

            foreach (var id in m_OutgoingSignalGuids)
            {
                if (Guid.TryParse(id, out var guid) && SignalsManager.Instance.GetValueByGuid(guid) != null)
                {
                    return true;
                }
            }
            return false;
        }
        
        private void SetupIncoming()
        {
            foreach (var id in m_IncomingSignalGuids)
            {
                // Unlike the validity checks, Guid.Parse throws here on a malformed entry, which
                // stops the remaining subscriptions.
                AddIncomingSignalFromGuid(Guid.Parse(id));
            }
        }
        
        private void SetupOutgoing()
        {
            // Clearing first lets Setup run again without adding a signal twice; the incoming side
            // needs no clearing because subscribing removes the handler before adding it.
            m_OutgoingBooleanSignals.Clear();
            m_OutgoingIntSignals.Clear();
            m_OutgoingFloatSignals.Clear();
            m_OutgoingStringSignals.Clear();
            m_OutgoingObjectSignals.Clear();
            foreach (var id in m_OutgoingSignalGuids)
            {
                AddOutgoingSignalFromGuid(Guid.Parse(id));
            }
        }

        private void AddOutgoingSignalFromGuid(Guid id)
        {
            // Unknown Guids are skipped silently. The cast relies on each subclass reporting the
            // tag that matches its class; a tag that fits no case is ignored.
            var signal = SignalsManager.Instance.GetValueByGuid(id);
            if (signal == null)
            {
                return;
            }
            
            switch (signal.SignalType)
            {
                case SignalTypes.Boolean:
                    m_OutgoingBooleanSignals.Add((BoolSignal)signal);
                    break;
                case SignalTypes.Int:
                    m_OutgoingIntSignals.Add((IntSignal)signal);
                    break;
                case SignalTypes.Float:
                    m_OutgoingFloatSignals.Add((FloatSignal)signal);
                    break;
                case SignalTypes.String:
                    m_OutgoingStringSignals.Add((StringSignal)signal);
                    break;
                case SignalTypes.Object:
                    m_OutgoingObjectSignals.Add((ObjectSignal)signal);
                    break;
            }
        }
        
        private void RemoveOutgoingSignalFromGuid(Guid id)
        {
            var signal = SignalsManager.Instance.GetValueByGuid(id);
            // The as casts give null for every list but the matching one, and removing null
            // changes nothing; if the manager no longer has the Guid, signal is null and no list
            // changes.
            m_OutgoingBooleanSignals.Remove(signal as BoolSignal);
            m_OutgoingIntSignals.Remove(signal as IntSignal);
            m_OutgoingFloatSignals.Remove(signal as FloatSignal);
            m_OutgoingStringSignals.Remove(signal as StringSignal);
            m_OutgoingObjectSignals.Remove(signal as ObjectSignal);
        }
        
        private void AddIncomingSignalFromGuid(Guid id)
        {
            var signal = SignalsManager.Instance.GetValueByGuid(id);
            if (signal == null)
            {
                return;
            }
            
            switch (signal.SignalType)
            {
                case SignalTypes.Boolean:
                    var boolSig = (BoolSignal)signal;
                    // Removing before adding keeps one handler per signal, so AddIncoming followed
                    // by Setup does not make the event fire twice per change.
                    boolSig.OnValueChanged -= InvokeBoolActions;
                    boolSig.OnValueChanged += InvokeBoolActions;
                    break;
                case SignalTypes.Int:
                    var intSig = (IntSignal)signal;
                    intSig.OnValueChanged -= InvokeIntActions;
                    intSig.OnValueChanged += InvokeIntActions;
                    break;
                case SignalTypes.Float:
                    var floatSig = (FloatSignal)signal;
                    floatSig.OnValueChanged -= InvokeFloatActions;
                    floatSig.OnValueChanged += InvokeFloatActions;
                    break;
                case SignalTypes.String:
                    var stringSig = (StringSignal)signal;
                    stringSig.OnValueChanged -= InvokeStringActions;
                    stringSig.OnValueChanged += InvokeStringActions;
                    break;
                case SignalTypes.Object:
                    var objectSig = (ObjectSignal)signal;
                    objectSig.OnValueChanged -= InvokeObjectActions;
                    objectSig.OnValueChanged += InvokeObjectActions;
                    break;
            }
        }
        
        private void RemoveIncomingSignalFromGuid(Guid id)
        {
            var signal = SignalsManager.Instance.GetValueByGuid(id);
            if (signal == null)
            {
                return;
            }
            
            switch (signal.SignalType)
            {
                case SignalTypes.Boolean:
                    var boolSig = (BoolSignal)signal;
                    boolSig.OnValueChanged -= InvokeBoolActions;
                    break;
                case SignalTypes.Int:
                    var intSig = (IntSignal)signal;
                    intSig.OnValueChanged -= InvokeIntActions;
                    break;
                case SignalTypes.Float:
                    var floatSig = (FloatSignal)signal;
                    floatSig.OnValueChanged -= InvokeFloatActions;
                    break;
                case SignalTypes.String:
                    var stringSig = (StringSignal)signal;
                    stringSig.OnValueChanged -= InvokeStringActions;
                    break;
                case SignalTypes.Object:
                    var objectSig = (ObjectSignal)signal;
                    objectSig.OnValueChanged -= InvokeObjectActions;
                    break;
            }
        }


        /// <summary>
        /// The forwarders are fixed methods, so the same delegate can be detached later; the null
        /// check covers events with no listeners.
        /// </summary>
        private void InvokeBoolActions(bool oldValue, bool newValue)
        {
            IncomingBoolActions?.Invoke(oldValue, newValue);
        }
        
        private void InvokeIntActions(int oldValue, int newValue)
        {
            IncomingIntActions?.Invoke(oldValue, newValue);
        }
        
        private void InvokeFloatActions(float oldValue, float newValue)
        {
            IncomingFloatActions?.Invoke(oldValue, newValue);
        }
        
        private void InvokeStringActions(string oldValue, string newValue)
        {
            IncomingStringActions?.Invoke(oldValue, newValue);
        }

        private void InvokeObjectActions(ObjectIdentifierData oldValue, ObjectIdentifierData newValue)
        {
            IncomingObjectActions?.Invoke(oldValue, newValue);
        }
    }
}
