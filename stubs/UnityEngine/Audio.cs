// Stand-in for the Unity engine: sound and particle effects. Nothing is heard or drawn; what was
// played is kept so the host can show it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        /// <summary>
        /// Every one-shot played: the clip, its volume and the pitch at that moment.
        /// </summary>
        public readonly List<(AudioClip clip, float volume, float pitch)> Played = new List<(AudioClip, float, float)>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Played.Add((clip, volume * volumeScale, pitch));
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
