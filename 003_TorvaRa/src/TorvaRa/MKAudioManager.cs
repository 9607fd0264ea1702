/*
 * Keeps the sound and music switches in PlayerPrefs and tracks the pause flags, the current music
 * name and when each clip was last played. The play methods return null. CanPlayClip uses the
 * times that Play(AudioClip) records to throttle repeats of one clip.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace TorvaRa
{
    /// <summary>
    /// Plays sounds and music by name from the sound libraries. This build has no audio: the calls
    /// keep the flags and play nothing.
    /// </summary>
    public static class MKAudioManager
    {
        public enum FadeTypes
        {
            FadeOutFadeIn,
            CrossFade,
            None
        }

        private const string SoundEffectsEnabledKey = "MKAudioManager_SoundEffectsEnabled";
        private const string MusicEnabledKey = "MKAudioManager_MusicEnabled";

        /// <summary>
        /// When set, sounds and music pause while the application is out of focus.
        /// </summary>
        public static bool AutoPauseResumeOnFocus = true;

        public static bool SoundEffectsEnabled
        {
            // A missing key reads as 1, so both switches start on. Any stored value other than 1
            // reads as off.
            get { return PlayerPrefs.GetInt(SoundEffectsEnabledKey, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(SoundEffectsEnabledKey, value ? 1 : 0);
                // The value is saved at once, so it is kept even when the app exits without a
                // normal quit.
                PlayerPrefs.Save();
            }
        }

        public static bool MusicEnabled
        {
            get { return PlayerPrefs.GetInt(MusicEnabledKey, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static bool SoundsPaused { get; private set; }
        public static bool MusicPaused { get; private set; }
        public static string CurrentMusic { get; private set; }

        /// <summary>
        /// Holds the last play time of each clip in Time.realtimeSinceStartup seconds, which keep
        /// counting while Time.timeScale is 0. No code here removes entries.
        /// </summary>
        private static readonly Dictionary<AudioClip, float> clipPlayTimes = new Dictionary<AudioClip, float>();

        public static AudioSource Play(string soundName)
        {
            // A name given without a library is looked up in SoundLibraries.Sounds.
            return Play(soundName, SoundLibraries.Sounds);
        }

        public static AudioSource Play(string soundName, SoundLibraries library, bool loop = false, float volume = 1f, float pitch = -1f)
        {
            return Play(soundName, library.ToString(), loop, volume, pitch);
        }

        public static AudioSource Play(string soundName, string library, bool loop = false, float volume = 1f, float pitch = -1f)
        {
            return null;
        }

        public static AudioSource Play(AudioClip clip)
        {
            if (clip != null)
            {
                // Only this overload records a play time, so plays by name do not affect
                // CanPlayClip.
                clipPlayTimes[clip] = Time.realtimeSinceStartup;
            }
            return null;
        }

        public static AudioSource Play3D(string soundName, string library, Vector3 position, bool loop = false, float volume = 1f, float pitch = -1f, float maxDistance = 500f)
        {
            return null;
        }

        public static void PlayMusic(string musicName, SoundLibraries library, float volume, float fadeTime, bool loop, FadeTypes fadeType, bool restartIfPlaying)
        {
            // Only the name is kept. The volume, fade and loop settings are not stored.
            CurrentMusic = musicName;
        }

        /// <summary>
        /// True when the clip has not been played in the last time seconds.
        /// </summary>
        public static bool CanPlayClip(AudioClip clip, float time)
        {
            if (!SoundEffectsEnabled || clip == null)
            {
                return false;
            }

            float lastPlayed;
            // A clip never played here passes. Otherwise it needs time seconds since its last
            // play: a clip played at 10.0 with time 0.5 fails at 10.3 and passes from 10.5 on.
            return !clipPlayTimes.TryGetValue(clip, out lastPlayed) || Time.realtimeSinceStartup - lastPlayed >= time;
        }

        public static void PauseSounds(float fadeTime)
        {
            // The pause and resume methods only set their flags, and the per-library overloads
            // change nothing.
            SoundsPaused = true;
        }

        public static void PauseSounds(string library, float fadeTime)
        {
        }

        public static void ResumeSounds(float fadeTime)
        {
            SoundsPaused = false;
        }

        public static void ResumeSounds(string library, float fadeTime)
        {
        }

        public static void PauseMusic(float fadeTime)
        {
            MusicPaused = true;
        }

        public static void ResumeMusic(float fadeTime)
        {
            MusicPaused = false;
        }
    }
}
