/*
 * Builds short mono sound effects from per-sample formulas and plays them through a small pool of
 * audio sources. Each public clip method passes Yap a name, a duration and a function of time t in
 * seconds and position u from 0 up to 1. Yap renders the samples, scales them to a 0.8 peak and
 * caches the clip by name, so each formula runs only on the first request. Noise comes from one
 * shared xorshift state, so a clip's content depends on which clips were built before it. Cal
 * creates three persistent sources on first use and rotates through them.
 */
using UnityEngine;

namespace Berber
{
    /// <summary>
    /// Tüm ses efektleri prosedürel olarak üretilir; hiçbir ses dosyası gerekmez.
    /// </summary>
    public static class Sesler
    {
        const int HZ = 44100;
        /// <summary>
        /// Keyed only by name, so a later call with the same name returns the first clip even if
        /// its duration or formula differ.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, AudioClip> onbellek
            = new System.Collections.Generic.Dictionary<string, AudioClip>();
        static AudioSource[] kanal;
        static int sira;

        static AudioClip Yap(string ad, float sure, System.Func<float, float, float> f)
        {
            if (onbellek.TryGetValue(ad, out var klip)) return klip;
            int n = Mathf.CeilToInt(sure * HZ);
            float[] veri = new float[n];
            // Starting from a tiny positive peak keeps the later division from being by zero when
            // every sample is silent.
            float tepe = 0.0001f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)HZ, u = i / (float)n;
                veri[i] = f(t, u);
                tepe = Mathf.Max(tepe, Mathf.Abs(veri[i]));
            }
            // Scales so the loudest sample has magnitude 0.8; a peak of 2.5 turns a sample of 1.25
            // into 0.4.
            for (int i = 0; i < n; i++) veri[i] = veri[i] / tepe * 0.8f;
            klip = AudioClip.Create("KK_" + ad, n, 1, HZ, false);
            klip.SetData(veri, 0);
            onbellek[ad] = klip;
            return klip;
        }

        // Tekrarlanabilir gürültü (xorshift)
        static uint tohum = 12345;
        static float Gurultu()
        {
            // Xorshift32 with shifts 13, 17 and 5; the nonzero seed keeps the state from ever
            // reaching zero.
            tohum ^= tohum << 13; tohum ^= tohum >> 17; tohum ^= tohum << 5;
            // Maps the full uint range linearly onto -1 to 1.
            return tohum / 4294967295f * 2f - 1f;
        }

        public static AudioClip Vizilti() => Yap("vizilti", 1.0f, (t, u) =>
        {
            // 100 Hz temel frekans ve harmonikleri, çift harmonikler zayıflatılmış
            float ses = 0f;
            for (int k = 1; k <= 9; k++)
                ses += Mathf.Sin(2f * Mathf.PI * 100f * k * t) / (k * (k % 2 == 0 ? 1.6f : 1f));
            // The clamp flattens peaks before Yap rescales the whole clip.
            ses = Mathf.Clamp(ses * 1.4f, -1f, 1f);               // hafif kırpma
            return ses * 0.8f + Gurultu() * 0.06f;
        });
        public static AudioClip Pof() => Yap("pof", 0.35f, (t, u) =>
        {
            float n = Gurultu() * Mathf.Exp(-t * 18f);
            float tok = Mathf.Sin(2 * Mathf.PI * (90 - 50 * u) * t) * Mathf.Exp(-t * 14f);
            return n * (1 - u) + tok * 0.8f;
        });
        public static AudioClip Sicrama() => Yap("sicrama", 0.7f, (t, u) =>
        {
            // Gürültü + frekansı titreşen bir ton
            float n = Gurultu();
            // Pitch wobbles between 300 and 1500 Hz, and the inner envelope restarts nine times
            // per second.
            float vin = Mathf.Sin(2 * Mathf.PI * (900 + 600 * Mathf.Sin(t * 40f)) * t)
                        * Mathf.Exp(-((t * 9f) % 1f) * 6f) * 0.25f;
            return (n * 0.9f + vin) * Mathf.Exp(-t * 6f) * Mathf.Min(1f, t * 200f);
        });
        public static AudioClip Dokulme() => Yap("dokulme", 1.6f, (t, u) =>
        {
            // Zarflı, dalgalanan gürültü
            float n = Gurultu();
            // Fades in over the first 1/6 s and out over the last 1/3 s, reaching zero at 1.6 s.
            float zarf = Mathf.Min(1f, t * 6f) * Mathf.Min(1f, (1.6f - t) * 3f);
            return n * zarf * (0.6f + 0.4f * Mathf.Sin(t * 37f) * Mathf.Sin(t * 11f));
        });
        // Çatırtı
        public static AudioClip Catirti() => Yap("catirti", 0.45f, (t, u) =>
        {
            float v = 0f;
            for (int k = 0; k < 6; k++)
            {
                // Bursts start at 0, 0.012, 0.048, 0.108, 0.192 and 0.3 s, so the gaps grow
                // quadratically.
                float baslangic = 0.012f * k * k;
                if (t > baslangic) v += Gurultu() * Mathf.Exp(-(t - baslangic) * 160f);
            }
            // The 260 Hz tone stays silent until 0.08 s and then decays.
            float tik = Mathf.Sin(2 * Mathf.PI * 260f * t) * Mathf.Exp(-Mathf.Max(0f, t - 0.08f) * 22f)
                        * (t > 0.08f ? 0.5f : 0f);
            return v + tik;
        });
        public static AudioClip Fis() => Yap("fis", 0.9f, (t, u) =>
        {
            // Hızlı yükselen, yavaş sönen, hafif dalgalanan gürültü
            return Gurultu() * Mathf.Min(1, t * 20f) * Mathf.Exp(-t * 2.2f) * (0.7f + 0.3f * Mathf.Sin(t * 70f));
        });
        public static AudioClip Likirti() => Yap("likirti", 1.2f, (t, u) =>
        {
            // Frekansı yükselip sönen, sık tekrarlanan ton darbeleri ve biraz gürültü
            float dongu = (t * 7f) % 1f;                         // ~saniyede 7 darbe
            // Within each 1/7 s pulse, pitch sweeps from 320 toward 820 Hz while the amplitude
            // decays.
            float ses = Mathf.Sin(2 * Mathf.PI * (320 + 500 * dongu) * t) * Mathf.Exp(-dongu * 9f) * 0.7f;
            return ses + Gurultu() * 0.08f * Mathf.Min(1f, (1.2f - t) * 4f);
        });
        public static AudioClip Cinlama() => Yap("cinlama", 1.6f, (t, u) =>
        {
            // Art arda başlayan dört tiz ton
            float[] perde = { 1568f, 2093f, 2637f, 3136f };
            float ses = 0f;
            for (int k = 0; k < perde.Length; k++)
            {
                // Tones enter 70 ms apart, at 0, 0.07, 0.14 and 0.21 s.
                float basla = k * 0.07f;
                if (t > basla)
                    ses += Mathf.Sin(2 * Mathf.PI * perde[k] * (t - basla)) * Mathf.Exp(-(t - basla) * 3.2f);
            }
            return ses;
        });
        public static AudioClip Tokat() => Yap("tokat", 0.32f, (t, u) =>
        {
            float dar = Gurultu() * Mathf.Exp(-t * 70f);
            float thump = Mathf.Sin(2 * Mathf.PI * (140 - 60 * u) * t) * Mathf.Exp(-t * 30f);
            return dar + Gurultu() * Mathf.Exp(-t * 18f) * 0.12f + thump * 0.55f;
        });
        public static AudioClip Vin() => Yap("vin", 0.5f, (t, u) =>
        {
            // A half-sine envelope is zero at both ends and peaks mid-clip, and the 0.4 to 1.0
            // ramp tilts it toward the end.
            float s = Mathf.Sin(Mathf.PI * u);
            return Gurultu() * s * (0.4f + 0.6f * u);
        });

        public static void Cal(AudioClip c, float ses = 1f, float perde = 1f)
        {
            // Unity's bool conversion treats both null and destroyed clips as false.
            if (!c) return;
            // Rebuilds the pool when it was never made or its first source was destroyed.
            if (kanal == null || kanal[0] == null)
            {
                var go = new GameObject("KK_Sesler");
                Object.DontDestroyOnLoad(go);
                kanal = new AudioSource[3];
                for (int k = 0; k < 3; k++)
                {
                    kanal[k] = go.AddComponent<AudioSource>();
                    kanal[k].playOnAwake = false; kanal[k].spatialBlend = 0;
                }
            }
            // With three sources, a fourth sound stops whichever source was started three calls
            // earlier.
            var s = kanal[(sira++) % 3];
            s.Stop(); s.clip = c; s.volume = ses;
            // Adds up to 4% random pitch variation on each play.
            s.pitch = perde * Random.Range(0.96f, 1.04f);
            s.Play();
        }
    }
}
