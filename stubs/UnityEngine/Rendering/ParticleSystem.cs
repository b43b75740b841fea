// Stand-in for the Unity engine (particles): ParticleSystem keeps its play state and its particles (those emitted, or handed back by the caller); settings that are only written are dropped; nothing simulates or draws.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        public struct Burst
        {
            public Burst(float time, short minCount, short maxCount) { }
        }

        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime { get; set; }
        }

        public struct EmitParams { }

        public struct EmissionModule
        {
            public void SetBursts(Burst[] bursts) { }
        }

        // What the engine gives a new system: particles live 5 s, at most 1000 at once.
        const float StartLifetime = 5f;
        const int MaxParticles = 1000;

        private Particle[] alive = new Particle[0];
        private bool playing;

        public EmissionModule emission => new EmissionModule();
        public bool isPlaying => playing;
        public int particleCount => alive.Length;
        public bool loop { set { } }
        public Color startColor { set { } }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
                return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
                p.playing = true;
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    p.alive = new Particle[0];
            }
        }

        // New particles start at the system's origin with a full lifetime.
        public void Emit(EmitParams emitParams, int count)
        {
            List<Particle> list = new List<Particle>(alive);
            for (int i = 0; i < count && list.Count < MaxParticles; i++)
                list.Add(new Particle { remainingLifetime = StartLifetime });
            alive = list.ToArray();
        }

        public int GetParticles(Particle[] particles)
        {
            int n = System.Math.Min(particles.Length, alive.Length);
            System.Array.Copy(alive, particles, n);
            return n;
        }

        // The given particles replace the live ones; those whose lifetime has run out are gone.
        public void SetParticles(Particle[] particles, int size)
        {
            List<Particle> list = new List<Particle>();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f)
                    list.Add(particles[i]);
            alive = list.ToArray();
        }
    }
}
