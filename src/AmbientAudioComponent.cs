/*
 * Drives a looping AudioSource on the same object from location ambient-audio data. A clip is
 * either looked up in the asset database by GUID or passed in directly, then loop and volume are
 * set. Playback restarts only while m_IsPlaying holds, so changing the clip keeps the last Play or
 * Stop choice.
 */
using System;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;

[RequireComponent(typeof(AudioSource))]
public class AmbientAudioComponent : MonoBehaviour
{
    private AudioSource m_AudioSource;
    /// <summary>
    /// Set to true in Awake, so applied data plays at once until Stop is called. After that, Play
    /// and Stop are the only writers.
    /// </summary>
    private bool m_IsPlaying;

    private void Awake()
    {
        m_AudioSource = GetComponent<AudioSource>();
        m_IsPlaying = true;
    }

    public void ApplyLocationAmbientAudioData(AmbientAudioData ambientAudioData)
    {
        if (ambientAudioData is null)
        {
            return;
        }

        if (m_AudioSource == null)
        {
            return;
        }
        
        // If the string does not parse, guid stays Guid.Empty, and the branch below then sets a
        // null clip, which is silence.
        Guid.TryParse(ambientAudioData.AssetGuidString, out Guid guid);
        Asset asset = AssetDatabase.Instance.Search(guid);
        
        // The source is stopped before the clip and settings change, and it is restarted below
        // only if m_IsPlaying is set.
        m_AudioSource.Stop();
        m_AudioSource.loop = true;
        m_AudioSource.volume = ambientAudioData.Volume;
        
        if (guid == Guid.Empty)
        {
            m_AudioSource.clip = null;
        }
        else
        {
            m_AudioSource.clip = asset?.GetObject() as AudioClip;
        }

        if (m_IsPlaying)
        {
            m_AudioSource.Play();
        }
    }

    public void ApplyLocationAmbientAudioData(AmbientAudioData ambientAudioData, AudioClip audioClip)
    {
        m_AudioSource.Stop();
        m_AudioSource.loop = true;
        m_AudioSource.volume = ambientAudioData.Volume;
        m_AudioSource.clip = audioClip;

        if (m_IsPlaying)
        {
            m_AudioSource.Play();
        }
    }

    public void ApplyLocationAmbientAudioVolume(float volume)
    {
        if (m_AudioSource == null)
        {
            return;
        }

        m_AudioSource.volume = volume;
    }

    public void Play()
    {
        if (m_AudioSource == null)
        {
            return;
        }

        m_IsPlaying = true;
        
        m_AudioSource.Play();
    }

    public void Stop()
    {
        if (m_AudioSource == null)
        {
            return;
        }

        m_IsPlaying = false;
        
        m_AudioSource.Stop();
    }
}
