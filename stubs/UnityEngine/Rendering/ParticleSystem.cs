// Stand-in for the Unity engine: ParticleSystem with the modules the game sets (values kept, no particles drawn),
// ParticleSystemRenderer and the particle enums.
using System;

namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1 }
    /// <summary>
    /// Only these three shape types are defined in this stub, while Unity's ParticleSystemShapeType
    /// has many more, such as Hemisphere and Circle.
    /// </summary>
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Module values (the module structs read and write these).
        float _duration = 5f;
        bool _loop = true, _size3D, _emissionOn = true, _colorOn, _sizeOn, _forceOn;
        MinMaxCurve _lifetime = 5f, _speed = 5f, _size = 1f, _sizeX = 1f, _sizeY = 1f, _sizeZ = 1f, _rate = 10f, _lifeSize = 1f, _gravity, _forceX;
        MinMaxGradient _startColor = Color.white, _lifeColor = Color.white;
        int _maxParticles = 1000;
        ParticleSystemSimulationSpace _space;
        Burst[] _bursts = new Burst[0];
        ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        Vector3 _shapeScale = Vector3.one, _shapeRotation, _shapePosition;
        float _radius = 1f, _angle = 25f;

        bool _playing = true;   // playOnAwake
        float _time;

        public bool isPlaying => _playing;
        public bool isStopped => !_playing;
        public float time { get => _time; set => _time = value; }
        /// <summary>
        /// Nothing is ever emitted, so this stays 0 throughout, unlike Unity, where particleCount
        /// counts the live particles.
        /// </summary>
        public int particleCount { get; private set; }

        /// <summary>
        /// withChildren is ignored in this stub, unlike Unity, where true also plays every child
        /// particle system.
        /// </summary>
        public void Play(bool withChildren = true) { if (!_playing) _time = 0f; _playing = true; }
        /// <summary>
        /// withChildren is ignored here as well, while Unity also stops the child particle systems
        /// when it is true.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            _playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { particleCount = 0; _time = 0f; }
        }

        /// <summary>Time runs while playing; a system that does not loop stops once its duration and
        /// its particles' longest life are over.</summary>
        internal override void EngineUpdate()
        {
            if (!_playing) return;
            // Time advances only by Time.deltaTime, because this stub has no simulationSpeed or
            // useUnscaledTime settings to scale it.
            _time += Time.deltaTime;
            // A non-looping system is treated as finished at its duration plus its largest start
            // lifetime, for example 5 + 5 = 10 s with the defaults, rather than when its last
            // particle dies as in Unity.
            if (!_loop && _time >= _duration + Math.Max(_lifetime.constantMax, _lifetime.constant)) { _playing = false; particleCount = 0; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem ps) { s = ps; }
            public float duration { get => s._duration; set => s._duration = value; }
            public bool loop { get => s._loop; set => s._loop = value; }
            public MinMaxCurve startLifetime { get => s._lifetime; set => s._lifetime = value; }
            public MinMaxCurve startSpeed { get => s._speed; set => s._speed = value; }
            public MinMaxCurve startSize { get => s._size; set => s._size = value; }
            public bool startSize3D { get => s._size3D; set => s._size3D = value; }
            public MinMaxCurve startSizeX { get => s._sizeX; set => s._sizeX = value; }
            public MinMaxCurve startSizeY { get => s._sizeY; set => s._sizeY = value; }
            public MinMaxCurve startSizeZ { get => s._sizeZ; set => s._sizeZ = value; }
            public MinMaxGradient startColor { get => s._startColor; set => s._startColor = value; }
            public MinMaxCurve gravityModifier { get => s._gravity; set => s._gravity = value; }
            public int maxParticles { get => s._maxParticles; set => s._maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s._space; set => s._space = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem ps) { s = ps; }
            public bool enabled { get => s._emissionOn; set => s._emissionOn = value; }
            public MinMaxCurve rateOverTime { get => s._rate; set => s._rate = value; }
            public void SetBursts(Burst[] bursts) => s._bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem ps) { s = ps; }
            public ParticleSystemShapeType shapeType { get => s._shapeType; set => s._shapeType = value; }
            public float radius { get => s._radius; set => s._radius = value; }
            public float angle { get => s._angle; set => s._angle = value; }
            public Vector3 scale { get => s._shapeScale; set => s._shapeScale = value; }
            public Vector3 rotation { get => s._shapeRotation; set => s._shapeRotation = value; }
            public Vector3 position { get => s._shapePosition; set => s._shapePosition = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem ps) { s = ps; }
            public bool enabled { get => s._colorOn; set => s._colorOn = value; }
            public MinMaxGradient color { get => s._lifeColor; set => s._lifeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem ps) { s = ps; }
            public bool enabled { get => s._sizeOn; set => s._sizeOn = value; }
            public MinMaxCurve size { get => s._lifeSize; set => s._lifeSize = value; }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ForceOverLifetimeModule(ParticleSystem ps) { s = ps; }
            public bool enabled { get => s._forceOn; set => s._forceOn = value; }
            public MinMaxCurve x { get => s._forceX; set => s._forceX = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; constant = multiplier; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            /// <summary>Value at normalized time t; lerpFactor picks between the two constants.</summary>
            public float Evaluate(float time, float lerpFactor = 0f)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : curveMultiplier;
                    default: return constant;
                }
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; color = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; color = Color.white; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval;

            public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count)) { }
            public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { }
            public Burst(float _time, MinMaxCurve _count) { time = _time; count = _count; cycleCount = 1; repeatInterval = 0.01f; }
        }
    }
}
