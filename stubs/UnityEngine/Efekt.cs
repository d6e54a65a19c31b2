// Unity'nin yerine geçen kütüphane (stand-in): parçacık, animasyon, ses ve kare zamanlaması.
// Hiçbiri çıktı üretmez: ayarlar tutulur, Emit sayılır, sesler örneklerini tutar ama çalınmaz.
namespace UnityEngine
{
    /// <summary>
    /// Effect, animation, audio and frame-timing types keep only the settings and counters their
    /// callers read back. ParticleSystem keeps a particle count that only Emit raises and only a
    /// clearing Stop resets. Animation makes one state per assigned clip, and that state's length
    /// comes from the last key times of the clip's curves.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        /// <summary>Benzetim olmadığından yayılan parçacıklar ölmez; en çok maxParticles.</summary>
        public int particleCount { get; private set; }

        public void Play() { }
        public void Stop(bool cocuklar, ParticleSystemStopBehavior d) { if (d == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0; }
        public void Emit(EmitParams p, int adet) => particleCount = Mathf.Min(particleCount + adet, main.maxParticles);

        public struct EmitParams { public Vector3 position, velocity; public float startLifetime; }
        public class MainModule
        {
            public bool loop, playOnAwake;
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxGradient startColor;
            public MinMaxCurve startSize, gravityModifier, startLifetime, startSpeed;
            public int maxParticles = 1000;
        }
        public class EmissionModule { public bool enabled = true; public MinMaxCurve rateOverTime; }
        public class ShapeModule { public bool enabled = true; }
        public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }
        public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size; }

        public struct MinMaxCurve
        {
            public float min, max;
            public AnimationCurve curve;
            public MinMaxCurve(float a, float b) { min = a; max = b; curve = null; }
            public MinMaxCurve(float carpan, AnimationCurve e) { min = max = carpan; curve = e; }
            public static implicit operator MinMaxCurve(float f) => new MinMaxCurve(f, f);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; }
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }
        public void SetKeys(GradientColorKey[] r, GradientAlphaKey[] a) { colorKeys = r; alphaKeys = a; }
    }

    /// <summary>Eğri değerlendirilmez; yalnızca son anahtarın zamanı (klip uzunluğu için) tutulur.</summary>
    public class AnimationCurve
    {
        internal float son;
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve { son = t1 };
    }

    public enum WrapMode { Default, Once, Loop, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; private set; }
        public void SetCurve(string yol, System.Type tur, string ozellik, AnimationCurve e) => length = Mathf.Max(length, e.son);
    }

    public class AnimationState
    {
        public float time, speed = 1f, length;
        public WrapMode wrapMode;
    }

    /// <summary>Durumlar zamanı, hızı ve uzunluğu tutar; eğriler uygulanmaz.</summary>
    public class Animation : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<string, AnimationState> durumlar = new System.Collections.Generic.Dictionary<string, AnimationState>();
        AnimationClip klip;
        public AnimationClip clip
        {
            get => klip;
            set { klip = value; if (value) durumlar[value.name] = new AnimationState { length = value.length }; }
        }
        public AnimationState this[string ad] => durumlar.TryGetValue(ad, out var s) ? s : null;
        public bool Play() => clip && Play(clip.name);
        /// <summary>
        /// This only reports whether a state exists and neither resets nor advances its time,
        /// whereas Unity starts the clip and advances its time every frame.
        /// </summary>
        public bool Play(string ad) => this[ad] != null;
        public void Sample() { }
    }

    public class AudioClip : Object
    {
        float[] ornekler;
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        public static AudioClip Create(string ad, int n, int kanal, int hz, bool akis)
            => new AudioClip { name = ad, samples = n, frequency = hz, ornekler = new float[n * kanal] };
        public bool SetData(float[] v, int bas) { System.Array.Copy(v, 0, ornekler, bas, System.Math.Min(v.Length, ornekler.Length - bas)); return true; }
    }

    /// <summary>Ses çıkışı yok: çalma durumu tutulur.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even past the end of a clip that does not loop, whereas
        /// Unity clears it when playback ends.
        /// </summary>
        public void Play() => isPlaying = clip;
        public void Stop() => isPlaying = false;
    }

    public struct FrameTiming { public double cpuFrameTime, gpuFrameTime; }

    /// <summary>Zamanlama verisi yoktur: her zaman 0 kayıt döner.</summary>
    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint adet, FrameTiming[] zaman) => 0;
    }
}
