/*
 * Static hub for game audio. LoadDefs builds audio and audio-group definitions from config,
 * LoadModels creates the settings model that SoundOn and MusicOn read, and components register
 * effect sources and two music channels. An effect request resolves an id to a definition, fetches
 * its clip from AssetManager (loading async-marked clips on demand) and takes a free source from
 * the registered pool. Music alternates between the channels keyed A and B, and LoadAudio and
 * UnloadAudio load and release clips in batches grouped by load preference.
 */
using System;
using System.Collections.Generic;
using Core.AssetManager;
using Core.Profiling;
using Kitty.Audio;
using Kitty.DataModel;
using Kitty.Services;
using Newtonsoft.Json;
using UnityEngine;

namespace Kitty.Managers
{
	public static class AudioManager
	{
		/// <summary>
		/// Chooses both the fade length and how the new clip starts in MusicSource;
		/// IMMEDIATE_NO_LOOP is the only mode that does not loop.
		/// </summary>
		public enum MusicTransition
		{
			IMMEDIATE,
			IMMEDIATE_NO_LOOP,
			FAST_CROSSFADE,    
			CROSSFADE
		}

		public enum PlaybackType
		{
			Default,
			RandomFromAudioGroup,
			Music
		}

		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<Utils.DefaultLogger>();

		/// <summary>
		/// Maximum number of registered sources that may play the same clip at once; see
		/// GetAvailableAudioSource.
		/// </summary>
		private const int SIMULTANEOUS_CLIP_LIMIT = 3;
		/// <summary>
		/// LoadPreference value that lets a clip be loaded on demand when it is first played.
		/// </summary>
		private const string ASYNC_LOAD_ID = "async";

		private static Dictionary<string, AudioDef> audioDefMap = new Dictionary<string, AudioDef>();
		private static Dictionary<string, AudioGroupDef> audioGroupDefMap = new Dictionary<string, AudioGroupDef>();

		/// <summary>
		/// Proxies of batch loads made by LoadAudio, keyed by load preference, so UnloadAudio and
		/// Dispose can release them by LoadId.
		/// </summary>
		private static Dictionary<string, List<AssetLoadProxy>> assetLoadProxyMap = new Dictionary<string, List<AssetLoadProxy>>();
		/// <summary>
		/// Effect sources registered through RegisterAudioSource; they receive mute changes and
		/// serve as the playback pool.
		/// </summary>
		private static List<AudioSource> audioSources = new List<AudioSource>();

		/// <summary>
		/// Key of the music channel that last started; empty means neither, so the next PlayMusic
		/// starts on channel A.
		/// </summary>
		private static string currentMusicSourceKey = string.Empty;

		private static AudioSettingsModel audioSettingsModel;

		private static MusicSource musicSourceA;
		private static MusicSource musicSourceB;

		public static void LoadDefs()
		{
			audioDefMap.Clear();
			audioGroupDefMap.Clear();

			// Only the config keys are read here, and each definition is built from its key alone;
			// clearing the maps first lets a second call rebuild them.
			Dictionary<string, object> audioDefs = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "audio");
			foreach (string refId in audioDefs.Keys)
			{
				AudioDef def = new AudioDef(refId);
				audioDefMap.Add(refId, def);
			}

			Dictionary<string, object> audioGroupDefs = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "audiogroups");
			foreach (string refId in audioGroupDefs.Keys)
			{
				AudioGroupDef def = new AudioGroupDef(refId);
				audioGroupDefMap.Add(refId, def);
			}
		}

		public static void LoadModels()
		{
			SessionProfiler.RecordSample(string.Empty);

			// Applying the settings right away mutes or unmutes every source already registered to
			// match the stored model.
			audioSettingsModel = new AudioSettingsModel();
			AudioSettingsChanged();

			SessionProfiler.RecordSample(string.Empty);
		}

		public static void Dispose()
		{
			audioDefMap.Clear();
			audioGroupDefMap.Clear();

			// Releases every batch loaded by LoadAudio, then stops the registered effect sources
			// and drops their clips; the source list and the music channels stay registered.
			foreach (List<AssetLoadProxy> proxies in assetLoadProxyMap.Values)
			{
				if (proxies != null)
				{
					for (int i = 0; i < proxies.Count; ++i)
					{
						AssetManager.Instance.UnloadAssets(proxies[i].LoadId);
					}
					proxies.Clear();
				}
			}

			assetLoadProxyMap.Clear();

			// handle audio sources
			if (audioSources != null)
			{
				foreach (AudioSource audioSource in audioSources)
				{
					audioSource.Stop();
					audioSource.clip = null;
				}
			}
		}

		public static AudioDef GetAudioDef(string audioDefId)
		{
			AudioDef audioDef = null;
			// An unknown id logs a warning and returns null, which every caller here checks before
			// use.
			if (!audioDefMap.TryGetValue(audioDefId, out audioDef))
			{
				logger.Warn("Could not find AudioDef with id '{0}'", audioDefId);
				return null;
			}
			return audioDef;
		}

		public static AudioGroupDef GetAudioGroupDef(string audioGroupDefId)
		{
			AudioGroupDef audioGroupDef = null;
			if (!audioGroupDefMap.TryGetValue(audioGroupDefId, out audioGroupDef))
			{
				logger.Warn("Could not find AudioGroupDef with id '{0}'", audioGroupDefId);
				return null;
			}
			return audioGroupDef;
		}

		public static bool SoundOn
		{
			get
			{
				return audioSettingsModel.SoundOn;
			}
			set
			{
				// Setting the same value does nothing; a change reapplies the mute state to every
				// registered source and music channel.
				if (audioSettingsModel.SoundOn == value)
					return;

				audioSettingsModel.SoundOn = value;
				AudioSettingsChanged();
			}
		}

		public static bool MusicOn
		{
			get
			{
				return audioSettingsModel.MusicOn;
			}
			set
			{
				if (audioSettingsModel.MusicOn == value)
					return;

				audioSettingsModel.MusicOn = value;
				AudioSettingsChanged();
			}
		}

		private static void AudioSettingsChanged()
		{
			if (audioSources != null)
			{
				foreach (AudioSource audioSource in audioSources)
				{
					audioSource.mute = !SoundOn;
				}
			}

			if (musicSourceA != null)
			{
				musicSourceA.SetEnabled();
			}
			if (musicSourceB != null)
			{
				musicSourceB.SetEnabled();
			}
		}

		public static void RegisterAudioSource(AudioSource audioSource)
		{
			// There is no duplicate check, so registering the same source twice adds it twice to
			// the pool.
			audioSources.Add(audioSource);
		}

		public static void RegisterMusicSource(string musicSourceKey, MusicSource audioSource)
		{
			// Only the keys "A" and "B" are stored; any other key is ignored, and a later
			// registration with the same key replaces the earlier one.
			switch (musicSourceKey)
			{
				case "A":
				{
					musicSourceA = audioSource;
					break;
				}
				case "B":           
				{
					musicSourceB = audioSource;
					break;
				}
			}
		}

		public static void PlayType(PlaybackType playbackType, string audioId)
		{
			switch (playbackType)
			{
				case PlaybackType.Default:
				{
					PlayAudio(audioId);
					break;
				}
				case PlaybackType.RandomFromAudioGroup:
				{
					PlayRandomAudio(audioId);
					break;
				}
				case PlaybackType.Music:
				{
					// Music requests from here always use the default CROSSFADE transition.
					PlayMusic(audioId);
					break;
				}
				default:
				{
					logger.Error("Playback Type '{0}' is unhandled!");
					break;
				}
			}
		}

		private static void PlayMusic(AudioDef audioDef, MusicTransition transitionType)
		{
			AudioClip audioClip = null;
			// Music clips are not loaded on demand: an unloaded clip logs an error and nothing
			// changes.
			if (!AssetManager.Instance.TryGet<AudioClip>(audioDef.AudioAssetId, out audioClip))
			{
				logger.Error("AudioClip with id '{0}' has not been loaded yet!", audioDef.AudioAssetId);
				return;
			}
            
			// Both channels must be registered, since alternating needs one to fade out while the
			// other plays.
			if (musicSourceA == null || musicSourceB == null)
			{
				logger.Error("Unable to play music '{0}', no music source registered.", audioDef.AudioAssetId);
				return;
			}

			// From empty, A plays; the next call fades A out and plays B, making B current; the
			// call after that fades B out and plays A. With IMMEDIATE, the outgoing channel fades
			// over the 5-second default while the new one starts at full volume.
			if (string.IsNullOrEmpty(currentMusicSourceKey))
			{
				currentMusicSourceKey = musicSourceA.MusicSourceKey;
				musicSourceA.Play(audioClip, transitionType);
			}
			else
			{
				if (currentMusicSourceKey == musicSourceA.MusicSourceKey)
				{
					currentMusicSourceKey = musicSourceB.MusicSourceKey;
					musicSourceA.FadeMusicOut(transitionType);
					musicSourceB.Play(audioClip, transitionType);
				}
				else
				{
					currentMusicSourceKey = musicSourceA.MusicSourceKey;
					musicSourceB.FadeMusicOut(transitionType);
					musicSourceA.Play(audioClip, transitionType);
				}
			}
		}

		public static void PlayMusic(string audioDefId, MusicTransition crossfade = MusicTransition.CROSSFADE)
		{
			AudioDef audioDef = GetAudioDef(audioDefId);
			if (audioDef == null)
			{
				logger.Warn("Unable to find AudioDef with id '{0}'!", audioDefId);
				return;
			}

			PlayMusic(audioDef, crossfade);
		}

		public static void StopMusic()
		{
			// Stops both channels and clears the current key, so the next PlayMusic starts on A
			// again.
			musicSourceA.Stop();
			musicSourceB.Stop();

			currentMusicSourceKey = string.Empty;
		}

		public static bool IsMusicPlaying(string audioDefId)
		{
			AudioDef audioDef = GetAudioDef(audioDefId);
			if (audioDef == null)
			{
				logger.Warn("Unable to find AudioDef with id '{0}'!", audioDefId);
				return false;
			}

			AudioClip audioClip = null;
			if (!AssetManager.Instance.TryGet<AudioClip>(audioDef.AudioAssetId, out audioClip))
			{
				logger.Warn("AudioClip with id '{0}' has not been loaded yet!", audioDef.AudioAssetId);
				return false;
			}

			// Compares the current channel's clip with this definition's loaded clip; with no
			// current channel, nothing counts as playing.
			if (!string.IsNullOrEmpty(currentMusicSourceKey))
			{
				if (currentMusicSourceKey == musicSourceA.MusicSourceKey)
				{
					return musicSourceA.AudioSource.clip == audioClip;
				}

				return musicSourceB.AudioSource.clip == audioClip;
			}
			return false;
		}

		public static void PlayAudio(string audioId, float initialDelay = 0.0f, bool ignoreIfAudioPlaying = false, bool ignoreIfAlreadyPlayingThisSound = false)
		{
			AudioDef audioDef = GetAudioDef(audioId);
			if (audioDef == null)
			{
				logger.Warn("Unable to locate audio with id '{0}'", audioId);
				return;
			}

			// The definition is resolved now; with a delay of at least Mathf.Epsilon, only the
			// playback is postponed through DelayedCallController.
			if (initialDelay >= Mathf.Epsilon)
			{                
				Core.DelayedCallController.DelayCall(initialDelay, () => {
					PlayAudio(audioDef, ignoreIfAudioPlaying, ignoreIfAlreadyPlayingThisSound);
				});
			}
			else
			{        
				PlayAudio(audioDef, ignoreIfAudioPlaying, ignoreIfAlreadyPlayingThisSound);
			}
		}

		public static void PlayRandomAudio(string audioGroupId, float initialDelay = 0.0f, bool ignoreIfAudioPlaying = false)
		{
			AudioGroupDef audioGroupDef = GetAudioGroupDef(audioGroupId);
			if (audioGroupDef == null)
			{
				logger.Error("Unable to locate audio group with id '{0}'", audioGroupId);
				return;
			}
            
			// A random member id is resolved and then played by id, so the delay and the ignore
			// flag pass through to PlayAudio.
			AudioDef audioDef = GetAudioDef(audioGroupDef.GetRandomAudioDefId());
			if (audioDef == null)
			{
				logger.Warn("No sounds available to play in audio group with id '{0}'", audioGroupId);
				return;
			}

			PlayAudio(audioDef.Id, initialDelay, ignoreIfAudioPlaying);
		}

		private static void PlayAudio(AudioDef audioDef, bool ignoreIfAudioPlaying = false, bool ignoreIfAlreadyPlayingThisSound = false)
		{
			// ignoreIfAudioPlaying skips the sound if any registered source is busy;
			// ignoreIfAlreadyPlayingThisSound skips it only if this clip is already playing.
			if (ignoreIfAudioPlaying)
			{
				if (IsAudioPlaying())
				{
					return;
				}
			}

			if (ignoreIfAlreadyPlayingThisSound)
			{
				if (IsAudioPlayingThisSound(audioDef))
				{
					return;
				}
			}

			AudioClip audioClip = null;
			// A clip not yet in AssetManager is loaded on demand and played from the load callback
			// instead.
			if (!AssetManager.Instance.TryGet<AudioClip>(audioDef.AudioAssetId, out audioClip))
			{
				LoadAsyncAudioClip(audioDef, PlayAudioAfterAsyncLoad);
				return;
			}
			else
			{
				AudioSource source = GetAvailableAudioSource(audioClip);
				if (source == null)
				{
					return;
				}
				source.clip = audioClip;
				source.Play();
			}
		}
        
		public static void PlayAudioDirect(AudioClip audioClip)
		{
			AudioSource source = GetAvailableAudioSource(audioClip);
			if (source == null)
			{                
				return;
			}
			source.clip = audioClip;
			source.Play();
		}

		private static void PlayAudioAfterAsyncLoad(AudioDef audioDef)
		{
			AudioClip audioClip = null;
			// The clip is looked up again after the load; if it is still missing, the sound is
			// dropped with an error.
			if (!AssetManager.Instance.TryGet<AudioClip>(audioDef.AudioAssetId, out audioClip))
			{
				logger.Error("Unable to load audio clip: " + audioDef.AudioAssetId);
				return;
			}
			
			AudioSource source = GetAvailableAudioSource(audioClip);
			if (source == null)
			{                
				return;
			}
			source.clip = audioClip;
			source.Play();            
		}

		/// <summary>
		/// Plays the first entry of the named shindig controller whose Id matches audioId, using
		/// that entry's own clip rather than AssetManager; with no match, nothing plays.
		/// </summary>
		public static void PlayShindigAudio(string shindigId, string audioId)
		{
			Shindigs.IShindigController controller = KittyServices.Shindigs.GetShindigController(shindigId);
			if (controller == null)
			{
				logger.Error("Unable to locate shindig controller for {0}", shindigId);
				return;
			}

			Shindigs.Common.Audio.ShindigsAudioDef[] shindigAudioDefs = controller.AudioDefs;
			if (shindigAudioDefs == null)
			{
				logger.Error("No audio present for shindig controller {0}", shindigId);
				return;
			}

			foreach (var shindigAudioDef in shindigAudioDefs)
			{
				if (shindigAudioDef.Id == audioId)
				{
					AudioSource source = GetAvailableAudioSource(shindigAudioDef.AudioClip);
					if (source == null)
					{
						return;
					}
					source.clip = shindigAudioDef.AudioClip;
					source.Play();
					break;
				}
			}
		}

		private static System.Collections.IEnumerator PlaySoundDelayedCoroutine(AudioDef audioDef, float delay, bool ignoreIfAudioPlaying = false)
		{
			yield return new WaitForSeconds(delay);
			PlayAudio(audioDef, ignoreIfAudioPlaying);
		}

		private static bool IsAudioPlaying()
		{
			for (int i = 0, count = audioSources.Count; i < count; ++i)
			{
				AudioSource audioSource = audioSources[i];
				if (audioSource.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsAudioPlayingThisSound(AudioDef audioDef)
		{
			AudioClip audioClip = null;
			if (!AssetManager.Instance.TryGet<AudioClip>(audioDef.AudioAssetId, out audioClip))
			{
				return false;
			}

			for (int i = 0, count = audioSources.Count; i < count; ++i)
			{
				AudioSource audioSource = audioSources[i];
				if (audioSource.clip != null && audioSource.clip == audioClip && audioSource.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Scans the pool, counting sources already playing this clip and remembering the last idle
		/// one; null entries are logged and skipped. For example, a pool of [playing X, idle,
		/// playing X, idle] asked for clip X gives a count of 2 and returns the fourth source. With
		/// three sources on X, or none idle, it returns null and the sound is skipped.
		/// </summary>
		private static AudioSource GetAvailableAudioSource(AudioClip audioClip)
		{
			AudioSource availableSource = null;
			int clipCount = 0;
			for (int i = 0, count = audioSources.Count; i < count; ++i)
			{
				AudioSource audioSource = audioSources[i];
				if (audioSource == null)
				{
					logger.Error("Found a null AudioSource when requesting audio clip '{0}' to play!", audioClip.name);
					continue;
				}

				if (audioSource.isPlaying && audioSource.clip == audioClip)
				{
					++clipCount;
					continue;
				}

				if (!audioSource.isPlaying)
				{
					availableSource = audioSource;
				}
			}

			if (availableSource != null && clipCount < SIMULTANEOUS_CLIP_LIMIT)
			{
				availableSource.Stop();
				return availableSource;
			}

			return null;
		}

		public static void LoadAudio(string loadPreference, Action onComplete = null)
		{
			// Collects every defined clip whose load preference matches; if there are none and a
			// callback is given, the callback runs at once.
			List<string> assetsToLoad = GetAssetsToLoad(loadPreference);
			if (assetsToLoad.Count == 0 && onComplete != null)
			{
				logger.Info("No assets to load for LoadPreference '{0}'", loadPreference);
				onComplete();
				return;
			}

			// The proxy is stored under its preference before onComplete runs, so repeated loads
			// for one preference accumulate proxies that UnloadAudio releases together.
			AssetManager.Instance.LoadAssetsAsync(assetsToLoad, (AssetLoadProxy assetLoadProxy) => {
				List<AssetLoadProxy> proxies = null;
				if (!assetLoadProxyMap.TryGetValue(loadPreference, out proxies))
				{
					proxies = new List<AssetLoadProxy>();
					assetLoadProxyMap.Add(loadPreference, proxies);
				}

				proxies.Add(assetLoadProxy);

				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		private static void LoadAsyncAudioClip(AudioDef audioDef, Action<AudioDef> onComplete)
		{
			// Only definitions marked async may load on demand; for any other unloaded clip, an
			// error is logged and the sound is dropped.
			if (audioDef.LoadPreference != ASYNC_LOAD_ID)
			{
				logger.Error("Loading on demand an audio clip that is not marked as async: " + audioDef.AudioAssetId);
				return;
			}
			AssetManager.Instance.LoadAssetsAsync(new List<string> { audioDef.AudioAssetId }, (AssetLoadProxy assetLoadProxy) => {
				if (onComplete != null)
				{
                    onComplete(audioDef);
				}
			});            
		}

		public static void UnloadAudio(string loadPreference)
		{
			// Unloads each stored batch and empties the list but keeps the key, so a second call
			// finds nothing to unload.
			if (!assetLoadProxyMap.ContainsKey(loadPreference))
			{
				logger.Info("No assets to unload for LoadPreference '{0}'", loadPreference);
				return;
			}
			var proxies = assetLoadProxyMap[loadPreference];
			if (proxies != null && proxies.Count > 0)
			{
				for (int i = 0; i < proxies.Count; ++i)
				{
					AssetManager.Instance.UnloadAssets(proxies[i].LoadId);
				}
				proxies.Clear();
			}
		}

		public static List<string> GetAssetsToLoad(string loadPreference)
		{
			List<string> assetsToLoad = new List<string>();
			foreach (AudioDef audioDef in audioDefMap.Values)
			{
				if (audioDef.LoadPreference == loadPreference)
				{
					assetsToLoad.Add(audioDef.AudioAssetId);
				}
			}
			return assetsToLoad;
		}
	}
}
