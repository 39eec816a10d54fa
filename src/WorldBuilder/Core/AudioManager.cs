/*
 * Tracks ManagedAudioSource wrappers in a set and, once per frame, runs the on-stop callbacks of
 * sources whose clip ended by itself. ManagedAudioSource registers itself from its constructor,
 * and Update then polls every registered wrapper. A source counts as finished on its own only when
 * Unity reports it as not playing while the wrapper is neither paused, stopped nor already
 * notified.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Core
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// A set, so registering the same wrapper twice keeps a single entry.
        /// </summary>
        private HashSet<ManagedAudioSource> m_AudioSources = new HashSet<ManagedAudioSource>();

        public static AudioManager Instance { get; private set; }

        private void Awake()
        {
           // Each Awake overwrites Instance, so the manager that woke last is the one reached
           // through it.
           Instance = this;
        }

        private void Update()
        {
            // A copy: a source's on-stop action may deregister it.
            foreach (ManagedAudioSource source in new List<ManagedAudioSource>(m_AudioSources))
            {
                // Unity's null check also rejects a destroyed AudioSource. The paused and stopped
                // flags keep Pause() and an explicit Stop() from being read as a clip ending. The
                // invoked flag keeps the callback from repeating on every frame until Play resets
                // it.
                if (source.Source != null &&
                    !source.Source.isPlaying &&
                    source.IsPaused == false &&
                    source.IsStopped == false &&
                    source.OnStopActionHasBeenInvoked == false)
                {
                    source.InvokeOnStopAction();
                    // Marking the source stopped makes later frames skip it until Play runs again.
                    source.SetIsStopped(true);
                }
            }
        }

        public void RegisterSource(ManagedAudioSource audioSource)
        {
            m_AudioSources.Add(audioSource);
        }

        public void DeregisterSource(ManagedAudioSource removeSource)
        {
            foreach (ManagedAudioSource source in m_AudioSources)
            {
                if (source == removeSource)
                {
                    // Returning right after Remove means the enumerator of the modified set is
                    // never advanced again.
                    m_AudioSources.Remove(source);
                    return;
                }
            }
            Debug.LogWarning("Couldn't Deregister Audio Source.");
        }
    }
}
