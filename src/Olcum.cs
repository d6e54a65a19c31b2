/*
 * Measures performance in 4-second windows: each frame adds unscaled frame time, a frame count,
 * the worst frame and the CPU and GPU times from FrameTimingManager. When a window fills, it
 * publishes averages to the static fields, logs them with the screen size and the mask's ink
 * ratio, and resets.
 */
using UnityEngine;

namespace Dovme
{
    /// <summary>
    /// Oyun ici olcum: 4 saniyelik ortalama fps, en kotu kare, cpu ve gpu kare
    /// sureleri hesaplanir ve loga yazilir.
    /// </summary>
    public class Olcum : MonoBehaviour
    {
        public static float SonFps, SonEnKotuMs, SonCpu, SonGpu;
        private float t, enKotu;
        private int kare;
        private readonly FrameTiming[] zaman = new FrameTiming[1];
        private double cpuTop, gpuTop;
        private int zSay;

        private void Update()
        {
            float dt = Time.unscaledDeltaTime;
            t += dt; kare++; enKotu = Mathf.Max(enKotu, dt);
            FrameTimingManager.CaptureFrameTimings();   // her kare yakalanmazsa zamanlamalar guncellenmez
            if (FrameTimingManager.GetLatestTimings(1, zaman) > 0)
            {
                // Sums only frames whose timings were available, so the averages divide by zSay
                // instead of the frame count.
                cpuTop += zaman[0].cpuFrameTime; gpuTop += zaman[0].gpuFrameTime; zSay++;
            }
            // Keeps accumulating until at least 4 seconds of unscaled time have passed.
            if (t < 4f) return;
            SonFps = kare / t; SonEnKotuMs = enKotu * 1000f;
            // A value of -1 means no frame timings were available during the window.
            SonCpu = zSay > 0 ? (float)(cpuTop / zSay) : -1f;
            SonGpu = zSay > 0 ? (float)(gpuTop / zSay) : -1f;
            var m = Oyun.Ornek ? Oyun.Ornek.Maske : null;
            Debug.Log($"KK ölçüm: fps {SonFps:0.0}, en kötü kare {SonEnKotuMs:0.0} ms, cpu {SonCpu:0.0} ms, gpu {SonGpu:0.0} ms, ekran {Screen.width}x{Screen.height}, mürekkep {(m ? m.Oran : -1f):0.000}");
            t = 0; kare = 0; enKotu = 0; cpuTop = gpuTop = 0; zSay = 0;
        }
    }
}
