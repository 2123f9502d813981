// Stand-in for Master Audio: plain, plays nothing but remembers what was played and the mute, pause and bus state.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public class PlayedSound
        {
            public PlayedSound(string name, float volume, float time, bool audible)
            {
                Name = name;
                Volume = volume;
                Time = time;
                Audible = audible;
            }

            public string Name { get; }
            public float Volume { get; }
            public float Time { get; }
            public bool Audible { get; }
        }

        static MasterAudio s_instance;
        static readonly List<PlayedSound> s_played = new List<PlayedSound>();
        static readonly HashSet<string> s_mutedBuses = new HashSet<string>();
        static readonly Dictionary<string, float> s_busVolumes = new Dictionary<string, float>();
        static bool s_everythingMuted;
        static bool s_paused;

        public static IReadOnlyList<PlayedSound> Played
        {
            get { return s_played; }
        }

        public static bool IsEverythingMuted
        {
            get { return s_everythingMuted; }
        }

        public static bool IsPaused
        {
            get { return s_paused; }
        }

        // The master level is never changed by the game, so it stays at full.
        public static float MasterVolumeLevel
        {
            get { return 1f; }
        }

        // A new instance starts as a fresh scene's would: nothing muted, paused or played.
        void Awake()
        {
            s_instance = this;
            s_played.Clear();
            s_mutedBuses.Clear();
            s_busVolumes.Clear();
            s_everythingMuted = false;
            s_paused = false;
        }

        /// <summary>Null without a live instance. Muted or paused, the sound still plays, silently: the result says so.</summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            // Pitch, delay, variation name and scheduled play time are ignored in this stub, and
            // the bus mutes and volumes stored below never change what Record reports as audible,
            // unlike Master Audio, which applies them to the sound it plays.
            bool audible = Record(sType, volumePercentage);
            if (s_instance == null)
            {
                return null;
            }
            GameObject voice = new GameObject(sType);
            voice.transform.SetParent(s_instance.transform, false);
            SoundGroupVariation variation = voice.AddComponent<SoundGroupVariation>();
            variation.AdjustVolume(volumePercentage);
            return new PlaySoundResult(variation, audible);
        }

        /// <summary>True when the sound can be heard.</summary>
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return Record(sType, volumePercentage);
        }

        static bool Record(string sType, float volumePercentage)
        {
            bool audible = s_instance != null && !s_everythingMuted && !s_paused;
            s_played.Add(new PlayedSound(sType, volumePercentage, Time.time, audible));
            return audible;
        }

        public static void MuteEverything()
        {
            s_everythingMuted = true;
        }

        public static void UnmuteEverything()
        {
            s_everythingMuted = false;
        }

        public static void PauseEverything()
        {
            s_paused = true;
        }

        public static void UnpauseEverything()
        {
            s_paused = false;
        }

        public static void MuteBus(string busName)
        {
            s_mutedBuses.Add(busName);
        }

        public static void UnmuteBus(string busName, bool shouldCheckMuteStatus)
        {
            s_mutedBuses.Remove(busName);
        }

        public static void SetBusVolumeByName(string busName, float newVolume)
        {
            s_busVolumes[busName] = newVolume;
        }
    }

    public class PlaySoundResult
    {
        internal PlaySoundResult(SoundGroupVariation actingVariation, bool audible)
        {
            ActingVariation = actingVariation;
            Audible = audible;
        }

        public SoundGroupVariation ActingVariation { get; }
        public bool Audible { get; }
    }

    public class SoundGroupVariation : MonoBehaviour
    {
        public float VolumePercentage { get; private set; }

        public void AdjustVolume(float volumePercentage)
        {
            VolumePercentage = volumePercentage;
        }

        public void Stop()
        {
            Destroy(gameObject);
        }
    }
}
