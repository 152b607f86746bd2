// Stand-ins for UnityEngine.AudioSource, AudioClip and AudioListener: no sound is made. Every clip
// started (Play, PlayOneShot, PlayClipAtPoint) is recorded by name in AudioSource.Played. Clips hold
// no samples, so they last no time: a source stays playing only while it loops (a clip started
// without looping counts as playing in the frame it started), until Stop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>The master volume of all sound (0 to 1).</summary>
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>The names of the clips started, oldest first.</summary>
        public static readonly List<string> Played = new List<string>();

        private bool playing;
        private float startedAt = float.NegativeInfinity;
        private float oneShotAt = float.NegativeInfinity;
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public bool isPlaying
        {
            get { return playing && (loop || Time.time <= startedAt) || Time.time <= oneShotAt; }
        }

        /// <summary>Plays the clip from the start; without a clip nothing plays.</summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            playing = true;
            startedAt = Time.time;
            Played.Add(clip.name);
        }

        public void Stop()
        {
            playing = false;
            oneShotAt = float.NegativeInfinity;
        }

        /// <summary>Plays a clip once on top of whatever this source plays, scaled by volumeScale.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            oneShotAt = Time.time;
            Played.Add(clip.name);
        }

        /// <summary>Plays a clip once at a point in the world.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip != null)
            {
                Played.Add(clip.name);
            }
        }
    }
}
