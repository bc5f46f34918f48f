using UnityEngine;

namespace MeldaVik.Effects
{
    // Plays one-shot sounds through an AudioSource kept across scenes.
    public static class SoundManager
    {
        private static AudioSource _source;

        // The sound effects' volume, set in the options; the music follows the listener's.
        public static float Volume = 1f;

        public static void PlaySound(AudioClip clip, float volume)
        {
            // Created on first use and kept across scene loads. It is recreated if destroyed.
            if (_source == null)
            {
                GameObject go = new GameObject("SoundManager");
                Object.DontDestroyOnLoad(go);
                _source = go.AddComponent<AudioSource>();
            }
            // The clip volume is scaled by the global Volume, so 0.8 with Volume 0.5 plays at 0.4.
            _source.PlayOneShot(clip, volume * Volume);
        }
    }
}
