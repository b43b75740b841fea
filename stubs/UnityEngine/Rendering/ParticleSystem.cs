// Stand-in for the Unity engine (particles): ParticleSystem keeps its settings, play state and a list of emitted particles; its modules are views that write through to the system; nothing simulates or draws.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            public float Evaluate(float time)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return (constantMin + constantMax) * 0.5f;
                    case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    default: return constant;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { this.color = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Burst
        {
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public MinMaxCurve count { get; set; }

            public Burst(float time, short count) : this(time, count, count) { }

            public Burst(float time, short minCount, short maxCount) : this()
            {
                this.time = time;
                this.minCount = minCount;
                this.maxCount = maxCount;
                cycleCount = 1;
                repeatInterval = 0.01f;
                count = new MinMaxCurve(minCount, maxCount);
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public float angularVelocity { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasLifetime, hasColor, hasSize;
            private Vector3 pos, vel;
            private float life, size;
            private Color32 col;

            public Vector3 position { get { return pos; } set { pos = value; hasPosition = true; } }
            public Vector3 velocity { get { return vel; } set { vel = value; hasVelocity = true; } }
            public float startLifetime { get { return life; } set { life = value; hasLifetime = true; } }
            public Color32 startColor { get { return col; } set { col = value; hasColor = true; } }
            public float startSize { get { return size; } set { size = value; hasSize = true; } }
            public bool applyShapeToPosition { get; set; }

            public void ResetPosition() { hasPosition = false; }
            public void ResetVelocity() { hasVelocity = false; }
            public void ResetStartLifetime() { hasLifetime = false; }
            public void ResetStartColor() { hasColor = false; }
            public void ResetStartSize() { hasSize = false; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }

            public float duration { get { return s.durationValue; } set { s.durationValue = value; } }
            public bool loop { get { return s.looping; } set { s.looping = value; } }
            public bool prewarm { get { return s.prewarmValue; } set { s.prewarmValue = value; } }
            public bool playOnAwake { get { return s.playOnAwakeValue; } set { s.playOnAwakeValue = value; } }
            public MinMaxCurve startDelay { get { return s.startDelayCurve; } set { s.startDelayCurve = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetimeCurve; } set { s.startLifetimeCurve = value; } }
            public float startLifetimeMultiplier { get { return s.startLifetimeCurve.constant; } set { s.startLifetimeCurve = value; } }
            public MinMaxCurve startSpeed { get { return s.startSpeedCurve; } set { s.startSpeedCurve = value; } }
            public float startSpeedMultiplier { get { return s.startSpeedCurve.constant; } set { s.startSpeedCurve = value; } }
            public MinMaxCurve startSize { get { return s.startSizeCurve; } set { s.startSizeCurve = value; } }
            public float startSizeMultiplier { get { return s.startSizeCurve.constant; } set { s.startSizeCurve = value; } }
            public MinMaxCurve startRotation { get { return s.startRotationCurve; } set { s.startRotationCurve = value; } }
            public MinMaxGradient startColor { get { return s.startColorGradient; } set { s.startColorGradient = value; } }
            public MinMaxCurve gravityModifier { get { return s.gravityCurve; } set { s.gravityCurve = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.space; } set { s.space = value; } }
            public float simulationSpeed { get { return s.speed; } set { s.speed = value; } }
            public int maxParticles { get { return s.maxCount; } set { s.maxCount = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }

            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTimeCurve; } set { s.rateOverTimeCurve = value; } }
            public float rateOverTimeMultiplier { get { return s.rateOverTimeCurve.constant; } set { s.rateOverTimeCurve = value; } }
            public MinMaxCurve rateOverDistance { get { return s.rateOverDistanceCurve; } set { s.rateOverDistanceCurve = value; } }
            public int burstCount { get { return s.bursts.Length; } set { System.Array.Resize(ref s.bursts, value); } }

            public void SetBursts(Burst[] bursts) { s.bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone(); }
            public void SetBursts(Burst[] bursts, int size) { s.bursts = new Burst[size]; System.Array.Copy(bursts, s.bursts, size); }
            public int GetBursts(Burst[] bursts)
            {
                int n = System.Math.Min(bursts.Length, s.bursts.Length);
                System.Array.Copy(s.bursts, bursts, n);
                return n;
            }
            public void SetBurst(int index, Burst burst) { s.bursts[index] = burst; }
            public Burst GetBurst(int index) { return s.bursts[index]; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) { s = system; }

            public bool enabled { get { return s.shapeEnabled; } set { s.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.shapeKind; } set { s.shapeKind = value; } }
            public float radius { get { return s.shapeRadius; } set { s.shapeRadius = value; } }
            public float angle { get { return s.shapeAngle; } set { s.shapeAngle = value; } }
            public float arc { get { return s.shapeArc; } set { s.shapeArc = value; } }
            public Vector3 position { get { return s.shapePosition; } set { s.shapePosition = value; } }
            public Vector3 rotation { get { return s.shapeRotation; } set { s.shapeRotation = value; } }
            public Vector3 scale { get { return s.shapeScale; } set { s.shapeScale = value; } }
            public Mesh mesh { get { return s.shapeMesh; } set { s.shapeMesh = value; } }
        }

        private float durationValue = 5f;
        private bool looping = true;
        private bool prewarmValue;
        private bool playOnAwakeValue = true;
        private MinMaxCurve startDelayCurve = 0f;
        private MinMaxCurve startLifetimeCurve = 5f;
        private MinMaxCurve startSpeedCurve = 5f;
        private MinMaxCurve startSizeCurve = 1f;
        private MinMaxCurve startRotationCurve = 0f;
        private MinMaxGradient startColorGradient = Color.white;
        private MinMaxCurve gravityCurve = 0f;
        private ParticleSystemSimulationSpace space;
        private float speed = 1f;
        private int maxCount = 1000;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTimeCurve = 10f;
        private MinMaxCurve rateOverDistanceCurve = 0f;
        private Burst[] bursts = new Burst[0];
        private bool shapeEnabled = true;
        private ParticleSystemShapeType shapeKind = ParticleSystemShapeType.Cone;
        private float shapeRadius = 1f;
        private float shapeAngle = 25f;
        private float shapeArc = 360f;
        private Vector3 shapePosition;
        private Vector3 shapeRotation;
        private Vector3 shapeScale = Vector3.one;
        private Mesh shapeMesh;
        private Particle[] alive = new Particle[0];
        private bool playing;
        private bool paused;
        private float playTime;
        private uint seed;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused && alive.Length == 0;
        public bool isEmitting => playing && !paused && emissionEnabled;
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return playing || alive.Length > 0; }
        public int particleCount => alive.Length;
        public float time { get { return playTime; } set { playTime = value; } }
        public uint randomSeed { get { return seed; } set { seed = value; } }
        public bool useAutoRandomSeed { get; set; } = true;

        public bool loop { get { return looping; } set { looping = value; } }
        public Color startColor { get { return startColorGradient.color; } set { startColorGradient = value; } }
        public float startSize { get { return startSizeCurve.constant; } set { startSizeCurve = value; } }
        public float startLifetime { get { return startLifetimeCurve.constant; } set { startLifetimeCurve = value; } }
        public float startSpeed { get { return startSpeedCurve.constant; } set { startSpeedCurve = value; } }
        public float startDelay { get { return startDelayCurve.constant; } set { startDelayCurve = value; } }
        public float playbackSpeed { get { return speed; } set { speed = value; } }
        public float duration => durationValue;
        public bool playOnAwake { get { return playOnAwakeValue; } set { playOnAwakeValue = value; } }
        public int maxParticles { get { return maxCount; } set { maxCount = value; } }
        public bool enableEmission { get { return emissionEnabled; } set { emissionEnabled = value; } }
        public float emissionRate { get { return rateOverTimeCurve.constant; } set { rateOverTimeCurve = value; } }
        public ParticleSystemSimulationSpace simulationSpace { get { return space; } set { space = value; } }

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
            {
                if (!p.playing && !p.paused)
                    p.playTime = 0f;
                p.playing = true;
                p.paused = false;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.paused = true;
                p.playing = false;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.playing = false;
                p.paused = false;
                p.playTime = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    p.alive = new Particle[0];
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
                p.alive = new Particle[0];
        }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.playTime = restart ? t : p.playTime + t;
                p.paused = true;
                p.playing = false;
            }
        }

        public void Emit(int count) { Emit(new EmitParams(), count); }

        public void Emit(EmitParams emitParams, int count)
        {
            List<Particle> list = new List<Particle>(alive);
            for (int i = 0; i < count && list.Count < maxCount; i++)
            {
                float life = emitParams.hasLifetime ? emitParams.startLifetime : startLifetimeCurve.Evaluate(0f);
                Particle p = new Particle
                {
                    position = emitParams.hasPosition ? emitParams.position : shapePosition,
                    velocity = emitParams.hasVelocity ? emitParams.velocity : Vector3.zero,
                    startLifetime = life,
                    remainingLifetime = life,
                    startColor = emitParams.hasColor ? emitParams.startColor : (Color32)startColorGradient.color,
                    startSize = emitParams.hasSize ? emitParams.startSize : startSizeCurve.Evaluate(0f),
                    randomSeed = seed + (uint)list.Count
                };
                list.Add(p);
            }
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

        public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length); }
    }
}
