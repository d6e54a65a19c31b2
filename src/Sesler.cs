/*
 * Synthesizes game sounds procedurally as mono 44.1 kHz AudioClips and plays them. Each public
 * generator passes a name, a duration in seconds and a sample function to Yap, which samples the
 * function, normalizes the peak and caches the clip by name, so only the first call per name does
 * the work. The sample functions share one xorshift noise generator. Cal plays one-shot clips
 * through a lazily created pool of three sources, while Dongu attaches a silent looping source to
 * a given object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dovme {
// ===================================================================
//  SESLER.CS  —  Tüm sesleri kodla (prosedürel) sentezler.
// ===================================================================
public static class Sesler
{
    const int HZ = 44100;
    static readonly Dictionary<string, AudioClip> onbellek = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Calls f(t, u) for each of ceil(sure*HZ) samples, where t is the time in seconds and u runs
    /// from 0 toward 1 across the clip; for example, sure 1.0 gives 44100 samples.
    /// </summary>
    static AudioClip Yap(string ad, float sure, System.Func<float, float, float> f)
    {
        // The second test uses Unity's object check, so a cached clip that has been destroyed is
        // rebuilt instead of returned.
        if (onbellek.TryGetValue(ad, out var h) && h) return h;
        int n = Mathf.CeilToInt(sure * HZ);
        float[] v = new float[n]; float tepe = 0.0001f;
        for (int i = 0; i < n; i++) { float t = i / (float)HZ; v[i] = f(t, i / (float)n); if (Mathf.Abs(v[i]) > tepe) tepe = Mathf.Abs(v[i]); }
        // Scales the signal so the loudest sample lands at 0.8; tepe starts slightly above zero so
        // that an all-silent signal avoids division by zero.
        for (int i = 0; i < n; i++) v[i] = v[i] / tepe * 0.8f;
        h = AudioClip.Create("KK_" + ad, n, 1, HZ, false); h.SetData(v, 0);
        onbellek[ad] = h; return h;
    }

    static uint tohum = 12345;
    /// <summary>
    /// Xorshift step mapped to roughly -1..1. The state is shared by all generators and has a fixed
    /// seed, so a clip's noise depends on which clips were built before it.
    /// </summary>
    static float Gurultu() { tohum ^= tohum << 13; tohum ^= tohum >> 17; tohum ^= tohum << 5; return (tohum / 4294967295f) * 2 - 1; }

    public static AudioClip Vizilti() => Yap("vizilti", 1.0f, (t, u) => {
        // Sums nine harmonics of 120 Hz, weakening the even ones by an extra factor of 1.4, then
        // hard-clips the result for a harsher buzz.
        float s = 0; for (int k = 1; k <= 9; k++) s += Mathf.Sin(2 * Mathf.PI * 120 * k * t) / (k * (k % 2 == 0 ? 1.4f : 1f));
        return Mathf.Clamp(s * 1.6f, -1f, 1f) * 0.8f + Gurultu() * 0.05f; });
    public static AudioClip Lazer() => Yap("lazer", 1.0f, (t, u) =>
        Mathf.Sin(2 * Mathf.PI * 100 * t) * 0.5f + Mathf.Sin(2 * Mathf.PI * 200 * t) * 0.25f +
        Mathf.Sin(2 * Mathf.PI * 3000 * t + Mathf.Sin(2 * Mathf.PI * 5 * t) * 2f) * 0.18f + Gurultu() * 0.04f);
    public static AudioClip Cizirti() => Yap("cizirti", 1.0f, (t, u) => {
        // Only noise values beyond ±0.985 become full-scale clicks, giving sparse crackles over
        // the softer noise.
        float e = Gurultu(); float bz = Mathf.Abs(e) > 0.985f ? Mathf.Sign(e) : 0f;
        return e * 0.25f * (0.6f + 0.4f * Mathf.Sin(t * 2 * Mathf.PI * 3f)) + bz * 0.9f; });
    public static AudioClip Pof() => Yap("pof", 0.35f, (t, u) =>
        Gurultu() * Mathf.Exp(-t * 18f) * (1 - u) + Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(90, 40, u) * t) * Mathf.Exp(-t * 14f) * 0.8f);
    public static AudioClip Sicrama() => Yap("sicrama", 0.7f, (t, u) => {
        float c = Gurultu(); float sz = Mathf.Sin(2 * Mathf.PI * (900 + 600 * Mathf.Sin(t * 40f)) * t) * Mathf.Exp(-(t * 9f % 1f) * 6f) * 0.25f;
        return (c * 0.9f + sz) * Mathf.Exp(-t * 6f) * Mathf.Min(1f, t * 200f); });
    public static AudioClip Dokulme() => Yap("dokulme", 1.6f, (t, u) => {
        float g = Gurultu(), zarf = Mathf.Min(1f, t * 6f) * Mathf.Min(1f, (1.6f - t) * 3f);
        return g * zarf * (0.6f + 0.4f * Mathf.Sin(t * 37f) * Mathf.Sin(t * 11f)); });
    public static AudioClip Silme() => Yap("silme", 0.9f, (t, u) => {
        float zarf = Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2.4f));
        return Gurultu() * zarf * zarf * (0.7f + 0.3f * Mathf.Sin(t * 90f)); });
    public static AudioClip Cinlama() => Yap("cinlama", 1.6f, (t, u) => {
        float[] notlar = { 1568f, 2093f, 2637f, 3136f };
        float s = 0; for (int i = 0; i < notlar.Length; i++) { float b = i * 0.07f;
            // Each of the four tones starts 0.07 s after the previous one and decays on its own,
            // forming a quick rising arpeggio.
            if (t > b) s += Mathf.Sin(2 * Mathf.PI * notlar[i] * (t - b)) * Mathf.Exp(-(t - b) * 3.2f); }
        return s; });
    public static AudioClip Bip() => Yap("bip", 0.42f, (t, u) => {
        // Two beeps, from 0 to 0.13 s and from 0.22 to 0.35 s, with silence elsewhere.
        bool a1 = t < 0.13f, a2 = t > 0.22f && t < 0.35f;
        return (a1 || a2)
            ? Mathf.Sign(Mathf.Sin(2 * Mathf.PI * 1250f * t)) * 0.35f + Mathf.Sin(2 * Mathf.PI * 2500f * t) * 0.2f : 0f; });
    public static AudioClip Soguma() => Yap("soguma", 0.8f, (t, u) =>
        Gurultu() * (1 - u) * (1 - u) * 0.8f + Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(700, 300, u) * t) * 0.15f * (1 - u));
    public static AudioClip Motor() => Yap("motor", 1.7f, (t, u) => {
        float zarf = Mathf.Min(1f, t * 5f) * Mathf.Min(1f, (1.7f - t) * 5f);
        // The base pitch rises from 85 Hz to 115 Hz at mid-clip and falls back by the end.
        float f = 85 + 30 * Mathf.Sin(u * Mathf.PI); float s = 0;
        for (int k = 1; k <= 5; k++) s += Mathf.Sin(2 * Mathf.PI * f * k * t) / k;
        return (s * 0.7f + Gurultu() * 0.15f) * zarf; });
    public static AudioClip Vin() => Yap("vin", 0.5f, (t, u) => Gurultu() * Mathf.Sin(u * Mathf.PI) * (0.4f + 0.6f * u));

    /// <summary>
    /// Pool of three one-shot sources, plus a counter that picks the next source to use.
    /// </summary>
    static AudioSource[] kanal; static int sira;
    /// <summary>Tek seferlik ses çal.  perde: 1 = normal.</summary>
    public static void Cal(AudioClip c, float ses = 1f, float perde = 1f)
    {
        if (!c) return;
        // The pool is recreated if its holder object has been destroyed.
        if (kanal == null || !kanal[0])
        {
            var ob = new GameObject("KK_Sesler"); Object.DontDestroyOnLoad(ob);
            kanal = new AudioSource[3];
            for (int i = 0; i < 3; i++) { kanal[i] = ob.AddComponent<AudioSource>(); kanal[i].playOnAwake = false; kanal[i].spatialBlend = 0f; }
        }
        // Sources are used in turn: calls 1 to 4 go to sources 0, 1, 2, 0, so a fourth overlapping
        // sound cuts off the first. Pitch also gets a random variation of ±4%.
        var a = kanal[sira++ % 3]; a.Stop(); a.clip = c; a.volume = ses; a.pitch = perde * Random.Range(0.96f, 1.04f); a.Play();
    }
    /// <summary>Nesneye bağlı, sessiz başlayan döngü sesi.</summary>
    public static AudioSource Dongu(GameObject sahip, AudioClip c)
    {
        var a = sahip.AddComponent<AudioSource>();
        // The source starts playing at zero volume, so the caller must raise the volume to make it
        // audible.
        a.clip = c; a.loop = true; a.volume = 0f; a.spatialBlend = 0f; a.playOnAwake = false; a.Play();
        return a;
    }
}
}
