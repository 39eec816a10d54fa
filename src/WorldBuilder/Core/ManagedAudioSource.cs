/*
 * Wraps a Unity AudioSource with paused and stopped flags and an on-stop callback that fires once
 * per playback. Play clears the flags, while Stop and Pause update them. The registered
 * AudioManager polls these flags each frame to tell a clip that ended on its own from one paused
 * or stopped by code. Both paths run the callback through InvokeOnStopAction.
 */
using System;
using UnityEngine;

namespace WorldBuilder.Core
{
    public class ManagedAudioSource
    {
        private AudioSource m_Source;
        private bool m_IsPaused;
        /// <summary>
        /// Starts true so the manager ignores a source that has never been played.
        /// </summary>
        private bool m_IsStopped = true;
        private Action m_OnStopAction;
        /// <summary>
        /// Reset by Play; the manager checks it so that a finished clip's callback runs only once.
        /// </summary>
        private bool m_OnStopActionHasBeenInvoked = false;

        public AudioSource Source => m_Source;
        public bool IsPaused => m_IsPaused;
        public bool IsStopped => m_IsStopped;
        public bool OnStopActionHasBeenInvoked => m_OnStopActionHasBeenInvoked;

        public ManagedAudioSource(AudioManager manager, AudioSource source)
        {
            m_Source = source;
            // Without a manager the wrapper still works, but only Stop fires the callback; a clip
            // that ends on its own goes unnoticed.
            manager?.RegisterSource(this);
        }

        public void Play()
        {
            // A null source turns every control call into a no-op, including the callback in Stop.
            if (m_Source == null) return;

            m_Source.Play();

            m_IsPaused = false;
            m_IsStopped = false;
            m_OnStopActionHasBeenInvoked = false;
        }

        public void Stop()
        {
            if (m_Source == null) return;

            m_Source.Stop();
            // Runs the callback directly; setting IsStopped right after makes the manager skip
            // this source, so the callback does not fire twice.
            InvokeOnStopAction();

            m_IsPaused = false;
            m_IsStopped = true;
        }

        public void Pause()
        {
            if (m_Source == null) return;

            m_Source.Pause();
            // IsPaused keeps the manager from treating the silent source as finished.
            m_IsPaused = true;
        }

        public void UnPause()
        {
            if (m_Source == null) return;

            m_Source.UnPause();
            m_IsPaused = false;
        }

        public void InvokeOnStopAction()
        {
            m_OnStopAction?.Invoke();
            m_OnStopActionHasBeenInvoked = true;
        }

        public void RegisterOnStoppedCallback(Action callback)
        {
            // Multicast: adding the same callback twice runs it twice, and each removal drops one
            // copy.
            m_OnStopAction += callback;
        }

        public void DeregisterOnStoppedCallback(Action callback)
        {
            m_OnStopAction -= callback;
        }

        public void SetIsStopped(bool isStopped)
        {
            m_IsStopped = isStopped;
        }
    }
}
