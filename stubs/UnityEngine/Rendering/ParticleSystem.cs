// Stand-in for UnityEngine.ParticleSystem: no particles are simulated; it records whether it plays,
// how often Play was called and its main module's settings. Play, Stop and Clear act on the child
// systems too by default, as Unity's do; a system on an inactive object does not start.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private Color startColorValue = Color.white;

        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>How many times this system was started.</summary>
        public int PlayCount { get; private set; }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                if (p.gameObject.activeInHierarchy)
                {
                    p.playing = true;
                    p.PlayCount++;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.playing = false;
            }
        }

        /// <summary>Removes all particles; none are simulated, so there is nothing to remove.</summary>
        public void Clear(bool withChildren = true)
        {
        }

        /// <summary>Deactivating its object stops a system.</summary>
        protected internal override void EngineDisable()
        {
            playing = false;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>A view of the system's main settings; setting a property writes it to the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Color startColor
            {
                get { return system.startColorValue; }
                set { system.startColorValue = value; }
            }
        }
    }
}
