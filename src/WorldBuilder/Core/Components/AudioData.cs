/*
 * Drives a Unity AudioSource on the same object from settings saved as JSON: the clip guid,
 * volume, looping, play-on-start, 3D blend, doppler and full-volume distance. After loading,
 * AfterDeserialization resolves the clip through SetAsset, pushes the stored settings onto the
 * source and subscribes handlers to the incoming volume, play, stop, pause and play-stop
 * connectors. Update polls the source every frame and writes the is-playing connector only when
 * the playing state flips. Once RegisterOnStoppedCallback creates a managed wrapper, Play, Stop
 * and Pause act through it rather than the raw source, until OnInspectorClosed releases it.
 */
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Signals;
using WorldBuilder.Core.Gizmos;
using System;

namespace WorldBuilder.Core.Components
{
	public class AudioData : DataComponentBase
	{
		[JsonProperty("Volume")]
		float m_Volume = 1;

		[JsonProperty("AssetGuid")]
		string m_AssetGuid;

		[JsonProperty("IsLooping")]
		bool m_IsLooping;

		[JsonProperty("PlayOnStart")]
		bool m_PlayOnStart;

		[JsonProperty("Is3DAudio")]
		bool m_Is3DAudio = true;

		[JsonProperty("Doppler")]
		float m_Doppler = 1;

		/// <summary>
		/// Applied to AudioSource.minDistance, the distance within which the source plays at full
		/// volume.
		/// </summary>
		[JsonProperty("MaxVolumeDistance")]
		float m_MaxVolumeDistance = 1;

		[JsonIgnore] AudioSource m_AudioSource;
		/// <summary>
		/// Last isPlaying value seen by DetectIsPlayingChanges, so the is-playing connector fires
		/// on changes only, not every frame.
		/// </summary>
		[JsonIgnore] bool m_AudioSourceIsPlayingLastValue;
		/// <summary>
		/// Null until RegisterOnStoppedCallback runs, and null again after
		/// DeregisterManagedAudioSource.
		/// </summary>
		[JsonIgnore] ManagedAudioSource m_ManagedAudioSource;

		// Serialized but not exposed
		[JsonProperty("VolumeSignalConnector")]
		SignalConnector m_VolumeSignalConnector = new SignalConnector(SignalTypes.Float, SignalTypes.Unknown);

		[JsonProperty("IsPlayingSignalConnector")]
		SignalConnector m_IsPlayingSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);

		[JsonProperty("PlaySignalConnector")]
		SignalConnector m_PlaySignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

		[JsonProperty("StopSignalConnector")]
		SignalConnector m_StopSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

		[JsonProperty("PauseSignalConnector")]
		SignalConnector m_PauseSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

		[JsonProperty("PlayStopSignalConnector")]
		SignalConnector m_PlayStopSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

		// Don't serialize properties
		[JsonIgnore] public string AssetGuid => m_AssetGuid;
		[JsonIgnore] public bool IsLooping => m_IsLooping;
		[JsonIgnore] public bool PlayOnStart => m_PlayOnStart;
		[JsonIgnore] public float Volume => m_Volume;
		[JsonIgnore] public bool Is3DAudio => m_Is3DAudio;
		[JsonIgnore] public float Doppler => m_Doppler;
		[JsonIgnore] public float MaxVolumeDistance => m_MaxVolumeDistance;
		[JsonIgnore] public SignalConnector VolumeSignalConnector => m_VolumeSignalConnector;
		/// <summary>
		/// Reads m_AudioSource with no null check, so this needs Awake or SetAsset to have run
		/// first.
		/// </summary>
		[JsonIgnore] public bool IsPlaying => m_AudioSource.isPlaying;
		[JsonIgnore] public SignalConnector IsPlayingSignalConnector => m_IsPlayingSignalConnector;
		[JsonIgnore] public SignalConnector PlaySignalConnector => m_PlaySignalConnector;
		[JsonIgnore] public SignalConnector StopSignalConnector => m_StopSignalConnector;
		[JsonIgnore] public SignalConnector PauseSignalConnector => m_PauseSignalConnector;
		[JsonIgnore] public SignalConnector PlayStopSignalConnector => m_PlayStopSignalConnector;

		protected void Awake()
		{
			// AddOrGetComponent reuses an existing AudioSource rather than adding a second one.
			// The gizmo spawner is optional, so the call is skipped when it has no instance.
			m_AudioSource = AddOrGetComponent<AudioSource>();
			GizmoSpawner.Instance?.SpawnGizmo(this);
		}

		void Update()
		{
			// Update isPlaying from audio source
			DetectIsPlayingChanges();
		}

		public override System.Collections.Generic.List<string> GetAssetReferences()
		{
			// Returns null rather than an empty list when no clip is assigned.
			if (string.IsNullOrEmpty(m_AssetGuid))
			{
				return null;
			}

			var assets = new System.Collections.Generic.List<string>();
			assets.Add(m_AssetGuid);
			return assets;
		}

		public override void AfterDeserialization()
		{
			// Fetch audio clip object stored in guid and update audio source
			if (!string.IsNullOrEmpty(m_AssetGuid))
				SetAsset(Guid.Parse(m_AssetGuid));

			// Set connector input methods
			m_IsPlayingSignalConnector.Setup();
			// Set boolean value after deserialization ignoring signal (so that no signals are raised)
			if (m_AudioSource != null)
			{
				// Seeds the last-seen value from the source's current state, so the first Update
				// after loading raises no spurious is-playing signal.
				m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
			}
			else
			{
				m_AudioSourceIsPlayingLastValue = false;
			}

			m_VolumeSignalConnector.Setup();
			// Removing before adding leaves exactly one subscription even if AfterDeserialization
			// runs more than once. Removing a handler that is not subscribed does nothing.
			m_VolumeSignalConnector.IncomingFloatActions -= ChangeVolume;
			m_VolumeSignalConnector.IncomingFloatActions += ChangeVolume;

			// Reapplies the loaded values to the source. These setters dereference m_AudioSource
			// directly, so the source must already exist.
			ChangeIs3DAudio(m_Is3DAudio);
			ChangeDoppler(m_Doppler);
			ChangeMaxVolumeDistance(m_MaxVolumeDistance);

			m_PlaySignalConnector.Setup();
			m_PlaySignalConnector.IncomingBoolActions -= Play;
			m_PlaySignalConnector.IncomingBoolActions += Play;

			m_StopSignalConnector.Setup();
			m_StopSignalConnector.IncomingBoolActions -= Stop;
			m_StopSignalConnector.IncomingBoolActions += Stop;

			m_PauseSignalConnector.Setup();
			m_PauseSignalConnector.IncomingBoolActions -= Pause;
			m_PauseSignalConnector.IncomingBoolActions += Pause;

			m_PlayStopSignalConnector.Setup();
			m_PlayStopSignalConnector.IncomingBoolActions -= PlayStop;
			m_PlayStopSignalConnector.IncomingBoolActions += PlayStop;
		}

		public void Play()
		{
			if (m_ManagedAudioSource != null)
			{
				// Unpausing keeps the playback position, while Play restarts the clip.
				if (m_ManagedAudioSource.IsPaused)
				{
					m_ManagedAudioSource.UnPause();
				}
				else
				{
					m_ManagedAudioSource.Play();
				}
				return;
			}

			// A source counts as paused when it is not playing and its time is past 0 (see
			// IsAudioSourcePaused).
			if (IsAudioSourcePaused()) // Unpause without setting time back to 0
			{
				m_AudioSource?.UnPause();
			}
			else
			{
				m_AudioSource.Play();
			}
		}

		/// <summary>
		/// Connector handler: only a new value of true starts playback, and false is ignored. Pause
		/// and Stop below follow the same pattern.
		/// </summary>
		private void Play(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				Play();
			}
		}

		public void Stop()
		{
			if (m_ManagedAudioSource != null)
			{
				m_ManagedAudioSource.Stop();
				return;
			}

			m_AudioSource?.Stop();
		}

		private void Pause(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				Pause();
			}
		}

		public void Pause()
		{
			if (m_ManagedAudioSource != null)
			{
				m_ManagedAudioSource.Pause();
				return;
			}

			m_AudioSource?.Pause();
		}

		private void Stop(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				Stop();
			}
		}

		/// <summary>
		/// Lets one boolean level drive both actions: true plays and false stops.
		/// </summary>
		private void PlayStop(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				Play();
				return;
			}
			Stop();
		}

		public void SetAsset(Guid id)
		{
			m_AssetGuid = id.ToString();
			AudioClip audioClip = GetObjectFromAssetGuid<AudioClip>(m_AssetGuid);

			// Initialize audio source
			m_AudioSource = AddOrGetComponent<AudioSource>();

			m_AudioSource.clip = audioClip;
			m_AudioSource.volume = m_Volume;
			m_AudioSource.loop = m_IsLooping;

			// Because AfterDeserialization calls SetAsset, a play-on-start clip begins as soon as
			// it is loaded.
			if (m_PlayOnStart)
			{
				m_AudioSource.Play();
			}
		}

		public void ChangePlayOnStart(bool value)
		{
			m_PlayOnStart = value;
			// Turning the flag on also starts playback now. Turning it off does not stop a clip
			// that is already playing.
			if (m_PlayOnStart)
			{
				Play();
			}
		}

		public void ChangeIsLooping(bool value)
		{
			m_IsLooping = value;
			m_AudioSource.loop = m_IsLooping;
		}

		public void ChangeIs3DAudio(bool value)
		{
			m_Is3DAudio = value;
			// A spatialBlend of 1 is fully 3D and 0 is fully 2D.
			m_AudioSource.spatialBlend = m_Is3DAudio ? 1 : 0;
		}

		public void ChangeDoppler(float value)
		{
			m_Doppler = value;
			m_AudioSource.dopplerLevel = m_Doppler;
		}

		public void ChangeMaxVolumeDistance(float value)
		{
			m_MaxVolumeDistance = value;
			m_AudioSource.minDistance = m_MaxVolumeDistance;
		}

		private void ChangeVolume(float oldValue, float newValue)
		{
			ChangeVolume(newValue);
		}

		public void ChangeVolume(float value)
		{
			m_Volume = value;
			m_AudioSource.volume = m_Volume;
		}

		private void DetectIsPlayingChanges()
		{
			if (m_AudioSource == null)
			{
				return;
			}

			// Example: the last value is false and the clip starts. The stored value becomes true
			// and SetBool(true, true) is sent once. Later frames match the stored value, so
			// nothing more is sent.
			if (m_AudioSource.isPlaying != m_AudioSourceIsPlayingLastValue)
			{
				m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
				m_IsPlayingSignalConnector.SetBool(m_AudioSource.isPlaying, true);
			}
		}

		public void ChangeTime(float value)
		{
			// When not playing, the code plays, seeks, then pauses. A value above 0 leaves
			// IsAudioSourcePaused true, so a later Play unpauses from that point. With value 0,
			// the next Play restarts from the start.
			if (IsPlaying)
			{
				m_AudioSource.time = value;
			}
			else
			{
				// Set it to a time so that audio source know how long the clip is
				m_AudioSource.Play();
				// Pause the audio source
				m_AudioSource.time = value;
				m_AudioSource.Pause();
			}
		}

		public void RegisterOnStoppedCallback(Action onStoppedCallback)
		{
			if (m_ManagedAudioSource == null)
			{
				// The wrapper is created once. Later callbacks are registered on the same
				// instance.
				m_ManagedAudioSource = new ManagedAudioSource(AudioManager.Instance, m_AudioSource);
			}

			m_ManagedAudioSource.RegisterOnStoppedCallback(onStoppedCallback);
		}

		private void DeregisterManagedAudioSource()
		{
			if (m_ManagedAudioSource == null)
			{
				return;
			}
			// The AudioManager may have no instance. Clearing the field sends control back to the
			// raw source, and the next RegisterOnStoppedCallback creates a fresh wrapper.
			AudioManager.Instance?.DeregisterSource(m_ManagedAudioSource);
			m_ManagedAudioSource = null;
		}

		public override void OnInspectorClosed()
		{
			DeregisterManagedAudioSource();
		}

		private bool IsAudioSourcePaused()
		{
			if (m_AudioSource == null)
			{
				return false;
			}
			// A stopped source sits at time 0, so it is not treated as paused and Play starts it
			// from the beginning.
			return !m_AudioSource.isPlaying && m_AudioSource.time > 0;
		}
	}
}
