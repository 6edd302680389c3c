/*
 * Collects frame timings over windows of about four seconds: frame count, worst frame, and mean
 * CPU and GPU frame times from FrameTimingManager. At the end of each window it publishes them in
 * static fields, logs them with the remaining-hair ratio, and resets.
 */
using UnityEngine;

namespace Berber
{
    /// <summary>Her dört saniyede bir günlüğe kare süresi ölçümlerini yazar.</summary>
    public class Olcum : MonoBehaviour
    {
        private float t;
        private float enKotu;
        private int kare;
        private double cpuTop, gpuTop;
        private int zSay;
        private readonly FrameTiming[] zaman = new FrameTiming[1];
        public static float SonFps;
        public static float SonEnKotuMs;
        public static float SonCpu, SonGpu;

        private void Update()
        {
            float d = Time.unscaledDeltaTime;
            t += d; kare++;
            enKotu = Mathf.Max(enKotu, d);
            FrameTimingManager.CaptureFrameTimings();
            // Frames with no timing data are left out of the averages. If a whole window has none,
            // the CPU and GPU results are reported as -1.
            if (FrameTimingManager.GetLatestTimings(1, zaman) > 0)
            {
                cpuTop += zaman[0].cpuFrameTime;
                gpuTop += zaman[0].gpuFrameTime;
                zSay++;
            }
            // The window closes on the first frame where at least 4 s have built up, so windows
            // run slightly longer than four seconds.
            if (t < 4f) return;
            // Average fps is frames divided by elapsed unscaled time; for example, 240 frames in
            // 4.0 s gives 60.
            SonFps = kare / t;
            SonEnKotuMs = enKotu * 1000f;
            SonCpu = zSay > 0 ? (float)(cpuTop / zSay) : -1f;
            SonGpu = zSay > 0 ? (float)(gpuTop / zSay) : -1f;
            // The hair ratio is logged as -1 when there is no game instance or mask.
            var m = Oyun.Ornek ? Oyun.Ornek.Maske : null;
            Debug.Log($"KK ölçüm: fps {SonFps:0.0}, en kötü kare {SonEnKotuMs:0.0} ms, cpu {SonCpu:0.0} ms, gpu {SonGpu:0.0} ms, ekran {Screen.width}x{Screen.height}, kalan saç {(m ? m.Oran : -1f):0.000}");
            t = 0; kare = 0; enKotu = 0f; cpuTop = gpuTop = 0; zSay = 0;
        }
    }
}
