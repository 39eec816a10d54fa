/*
 * Scene-wide registry of signals, reached through a static Instance that the first manager to wake
 * claims and releases only when that same object is destroyed. It adds, deletes and looks up
 * signals by Guid, name, search text or type flags. It also runs an action one frame later as a
 * coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WorldBuilder.Signals
{
    public class SignalsManager : MonoBehaviour
    {
        public static SignalsManager Instance { get; private set; }
        
        public List<SignalBase> Signals => m_Signals;
        
        private List<SignalBase> m_Signals = new List<SignalBase>();
        
        private void Awake()
        {
            // A later manager does not replace the first and is not destroyed; Instance simply
            // never points to it.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
        
        /// <summary>
        /// No duplicate check here; SignalNameExists can be used beforehand.
        /// </summary>
        public void Add(SignalBase signal)
        {
            m_Signals.Add(signal);
        }
        
        public void Delete(SignalBase signal)
        {
            m_Signals.Remove(signal);
        }
        
        public void Delete(Guid id)
        {
            var index = m_Signals.FindIndex(x => x.Id == id);
            if (index != -1)
            {
                m_Signals.RemoveAt( index);
            }
        }
        
        public List<SignalBase> Search(string searchTerm)
        {
            if (string.IsNullOrEmpty(searchTerm))
            {
                // Returns a copy, so callers may change the result without touching the registry.
                return new List<SignalBase>(m_Signals);
            }
            
            searchTerm = searchTerm.ToLower();
            // Case-insensitive substring match: "door" finds "FrontDoorOpen".
            return m_Signals.FindAll(x => x.Name.ToLower().Contains(searchTerm));
        }
        
        public SignalBase GetValueByGuid(Guid id)
        {
            return m_Signals.Find(x => x.Id == id);
        }
        
        public bool SignalNameExists(string name)
        {
            return m_Signals.Find(x => x.Name == name) != null;
        }
        
        public void SetSignals(List<SignalBase> signals)
        {
            if (signals == null)
            {
                signals = new List<SignalBase>();
            }
            
            // The given list itself is kept, not a copy, and each signal is reset to its default
            // value.
            m_Signals = signals;
            foreach (var signal in signals)
            {
                signal.SetToDefaultValue();
            }
        }
        
        public List<SignalBase> GetAllSignalsByTypes(SignalTypes types)
        {
            // A signal matches when its type shares any set bit with types, so several types can
            // be combined with |.
            return m_Signals.Where(x => (types & x.SignalType) != 0).ToList();
        }
        
        public void StartCoroutineActionAfterOneFrame(Action action)
        {
            StartCoroutine(InvokeActionAfterOneFrame(action));
        }
        
        private IEnumerator InvokeActionAfterOneFrame(Action action)
        {
            // yield return null resumes on the next frame; the action never runs if the manager's
            // GameObject is deactivated or destroyed first.
            yield return null;
            action?.Invoke();
        }
    }
}
