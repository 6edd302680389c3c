/*
 * Records advertisement footage for one scene chosen on the command line. Start reads the scene,
 * the output folder and the capture scale, and fixes the capture frame rate at 30. It then runs
 * two coroutines side by side. Akis scripts the scene: it moves the camera, sends fake gift events
 * and opens recording windows through Kayit. Yaz saves a JPG at the end of every frame while the
 * kaydet flag that Kayit sets is on. Akis quits the application when its scene ends.
 */
using System.IO;
using System.Collections;
using UnityEngine;

namespace Berber
{
    // Reklam filmi kaydı: seçilen sahnede test hediyeleri verir, kamerayı sürer ve kayıt süresince
    // 30 fps kareleri JPG olarak diske yazar. -reklam <klasor> ile açılır.
    // Sahne: -sahne kes/tonik/kova/lion/galaxy/parlama/tokat
    public class Reklam : MonoBehaviour
    {
        const int FPS = 30;
        /// <summary>
        /// True whenever "-reklam" appears anywhere in the arguments, even when no folder follows
        /// it.
        /// </summary>
        public static bool Istendi => System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-reklam") >= 0;
        public static bool Etkin { get; private set; }

        string klasor, sahne;
        /// <summary>
        /// kare is the supersampling factor passed to CaptureScreenshotAsTexture, and sayac numbers
        /// the saved frames. sayac only advances while recording, so it counts frames written, not
        /// frames rendered.
        /// </summary>
        int kare = 2, sayac;
        bool kaydet;
        Coroutine kesme;

        static string Arg(string ad, string vars)
        {
            var a = System.Environment.GetCommandLineArgs();
            int i = System.Array.IndexOf(a, ad);
            // Returns the token after the flag only if that token exists and does not start with
            // "-". For "-reklam -sahne kes" the folder falls back to the default, and a negative
            // number would be rejected the same way.
            return i >= 0 && i + 1 < a.Length && !a[i + 1].StartsWith("-") ? a[i + 1] : vars;
        }

        void Start()
        {
            Etkin = true;
            sahne = Arg("-sahne", "kes");
            // Each scene writes into its own subfolder: "-reklam out -sahne tonik" gives
            // out/tonik.
            klasor = Path.Combine(Arg("-reklam", Path.Combine(Application.persistentDataPath, "reklam")), sahne);
            // A failed parse leaves kare at 0, and the clamp below raises that to 1, not to the
            // default 2. "-kare abc" gives 1 and "-kare 8" gives 4.
            int.TryParse(Arg("-kare", "2"), out kare);
            kare = Mathf.Clamp(kare, 1, 4);
            Directory.CreateDirectory(klasor);
            // captureFramerate fixes Time.deltaTime at 1/30 s however long encoding takes, so
            // every waited second maps to exactly 30 frames. A 7 s Kayit window yields about 210
            // files.
            Time.captureFramerate = FPS;
            StartCoroutine(Akis());
            StartCoroutine(Yaz());
        }

        IEnumerator Yaz()
        {
            var son = new WaitForEndOfFrame();
            while (true)
            {
                // Waits until the frame has finished rendering, so the capture holds the whole
                // frame.
                yield return son;
                if (!kaydet) continue;
                var doku = ScreenCapture.CaptureScreenshotAsTexture(kare);
                // Names are zero-padded to five digits (k_00000.jpg, k_00001.jpg, …), which keeps
                // them in order when sorted. JPG quality is 94.
                File.WriteAllBytes(Path.Combine(klasor, $"k_{sayac++:00000}.jpg"), doku.EncodeToJPG(94));
                // The capture texture is destroyed every frame; without this one texture would
                // pile up per recorded frame.
                Object.Destroy(doku);
            }
        }

        // Test için sahte hediye olayı
        static ObneRex.KKOlay Hediye(string ad, string kisi, int adet = 1) => new ObneRex.KKOlay
        {
            Tur = "gift",
            HediyeAd = ad,
            Adet = adet,
            Jeton = 1,
            Kisi = new ObneRex.KKKisi { Id = kisi.ToLowerInvariant(), Ad = kisi, Avatar = "" }
        };

        /// <summary>
        /// Wraps a gift built by Hediye, with a coin value of 1 and a lower-cased id, and hands it
        /// to Arayuz.Ornek.TestOlay.
        /// </summary>
        static void Ver(string hediye, string kisi, int adet = 1)
        {
            Arayuz.Ornek.TestOlay(Hediye(hediye, kisi, adet));
        }

        static WaitForSeconds Bekle(float sn) => new WaitForSeconds(sn);

        // Yükselme ve yön açısından (derece) kamera yönü
        static Vector3 Yon(float el, float az, ref Eksen a)
        {
            // Azimuth turns from arka toward yan, and elevation then tilts toward world up. el=0,
            // az=0 returns arka; el=90 returns straight up; az=-55 swings 55° toward -yan. The
            // Eksen passed by ref is only read.
            el *= Mathf.Deg2Rad; az *= Mathf.Deg2Rad;
            var v = a.arka * Mathf.Cos(az) + a.yan * Mathf.Sin(az);
            v = v.normalized * Mathf.Cos(el) + Vector3.up * Mathf.Sin(el);
            return v.normalized;
        }

        struct Eksen { public Vector3 arka, yan; }

        void KesBasla(float hiz = 1f, float elUst = 85f, float elAlt = -10f)
        {
            // Stops any running sweep first, so at most one Kes coroutine steers the camera.
            KesDur();
            kesme = StartCoroutine(Kes(hiz, elUst, elAlt));
        }
        void KesDur()
        {
            if (kesme != null) StopCoroutine(kesme);
            kesme = null;
        }

        // Kamera testere gibi: yükseklik 30 sn'de üstten alta iner, yön iki yana salınır
        IEnumerator Kes(float hiz, float elUst, float elAlt)
        {
            var mk = Oyun.Ornek.AnaMakine;
            float t = 0;
            while (true)
            {
                // hiz scales elapsed time, so at 1.4 a 30-unit sawtooth cycle takes about 21.4
                // real seconds.
                t += Time.deltaTime * hiz;
                // u runs from 0 to 1 and then snaps back. At t=15, u=0.5 and the elevation is
                // halfway between elUst and elAlt; at t=30 it jumps back to the top.
                float u = (t % 30f) / 30f;                              // 30 sn'de üstten alta
                float el = Mathf.Lerp(elUst, elAlt, u) * Mathf.Deg2Rad;
                // The amplitude of 1.3 rad is about 74.5°, and sin(0.9t) repeats about every 7 s.
                float az = Mathf.Sin(t * 0.9f) * 1.3f;                // ±75°
                // ArkaYon is read again each frame, so the side axis follows it if it changes.
                var arka = Oyun.Ornek.ArkaYon;
                var yan = Vector3.Cross(Vector3.up, arka);
                var nk = (arka * Mathf.Cos(az) + yan * Mathf.Sin(az)).normalized;
                mk.Git(nk * Mathf.Cos(el) + Vector3.up * Mathf.Sin(el));
                yield return null;
            }
        }

        void Log(string s) => Debug.Log($"KK reklam [{sahne} {Time.time:0.00}] {s} · kalan {Oyun.Ornek.Kalan} · win {Oyun.Ornek.ParlayanKafa} · kare {sayac}");

        IEnumerator Kayit(float sn)
        {
            // The window length is in game time, so at 30 fps a 4.5 s window is about 135 frames.
            kaydet = true;
            Log("kayıt başladı");
            yield return Bekle(sn);
            kaydet = false;
            Log("kayıt bitti");
        }

        IEnumerator Akis()
        {
            var oyun = Oyun.Ornek;
            yield return Bekle(1.5f);
            Arayuz.Ornek.TestHazir();
            yield return null;
            // Canlı bağlantıları kapat, saç maskesi hazır olana dek bekle
            foreach (var baglan in Object.FindObjectsByType<ObneRex.KKBaglanti>(FindObjectsSortMode.None)) baglan.enabled = false;
            while (!oyun.Maske.Hazir) yield return null;
            // A further one-second pause after the mask reports Hazir, before the scene starts.
            yield return Bekle(1f);

            // A scene name that matches no case runs nothing; it only logs "son" and quits.
            switch (sahne)
            {
                case "kes":
                    KesBasla(1f, 80f, 20f);
                    yield return Bekle(1.5f);
                    StartCoroutine(Kayit(7f));
                    // Waits 0.1 s past the 7 s window so that Kayit clears kaydet before the
                    // application quits.
                    yield return Bekle(7.1f);
                    break;
                case "tonik":
                    KesBasla(1.4f, 80f, 0f);
                    yield return Bekle(8f);
                    KesDur();
                    yield return Bekle(1.2f);
                    StartCoroutine(Kayit(4.5f));
                    yield return Bekle(0.3f);
                    Ver("Hand Hearts", "yildiz_21");
                    yield return Bekle(4.3f);
                    break;
                case "kova":
                    yield return Bekle(0.5f);
                    StartCoroutine(Kayit(4f));
                    yield return Bekle(0.25f);
                    Ver("Corgi", "mavi.kedi");
                    yield return Bekle(3.9f);
                    break;
                case "lion":
                    oyun.WinEkle(2, null);
                    yield return Bekle(4.5f);
                    StartCoroutine(Kayit(4f));
                    yield return Bekle(0.3f);
                    Ver("Lion", "aslan.reis");
                    yield return Bekle(3.8f);
                    break;
                case "galaxy":
                    oyun.WinEkle(52, null);
                    yield return Bekle(4.5f);
                    StartCoroutine(Kayit(4f));
                    yield return Bekle(0.3f);
                    Ver("Galaxy", "gece.kusu");
                    yield return Bekle(3.8f);
                    break;
                case "parlama":
                    Ver("Galaxy", "x");
                    yield return Bekle(4.5f);
                    {
                        var mk = oyun.AnaMakine;
                        var yon = new Eksen { arka = oyun.ArkaYon };
                        yon.yan = Vector3.Cross(Vector3.up, yon.arka);
                        for (int i = 0; i < 20; i++)
                        {
                            // Holds the camera at 30° elevation and -55° azimuth for 20 frames.
                            mk.Git(Yon(30f, -55f, ref yon));
                            yield return null;
                        }
                        // Points the camera for a single frame at the direction where the sweep
                        // below will end, reads mk.Nokta there, and then goes back to the start
                        // pose.
                        mk.Git(Yon(48f, 0f, ref yon));
                        yield return null;
                        var nokta = mk.Nokta;                         // tutamın bırakılacağı yer
                        mk.Git(Yon(30f, -55f, ref yon));
                        yield return null;
                        // A brush of radius 10 with target 0 and softness 0 cuts the whole head.
                        // Uzat then grows a patch at nokta, sized by Yaricap(0.07f).
                        oyun.Maske.Kes(oyun.Maske.KafaMerkez, 10f, 0f, 0f);
                        oyun.Maske.Uzat(nokta, oyun.Maske.Yaricap(0.07f), 1f, 0.3f);
                        yield return Bekle(2f);
                        Log("tutam hazır");
                        StartCoroutine(Kayit(9f));
                        yield return Bekle(0.6f);

                        const float SURE = 2.4f;
                        // The sweep uses Time.time, which advances by exactly 1/30 per frame here,
                        // so 2.4 s is 72 frames unless Kutlamada ends it early.
                        float t0 = Time.time;
                        while (Time.time - t0 < SURE && !oyun.Kutlamada)
                        {
                            // The lerps finish at u≈0.45 (about 1.09 s), moving azimuth from -55
                            // to 0 and elevation from 30 to 48. The wobble weight
                            // Clamp01(u*2.2-0.6) starts at u≈0.27 and reaches full at u≈0.73.
                            float u = Mathf.Clamp01((Time.time - t0) / SURE);
                            // yükseliyor + üst üste iki yavaş salınım (ayrı frekans: daire çizmiyor)
                            float a = Mathf.Lerp(-55f, 0f, Mathf.Clamp01(u * 2.2f)) + Mathf.Sin(u * 18f) * 8f * Mathf.Clamp01(u * 2.2f - 0.6f);
                            float b = Mathf.Lerp(30f, 48f, Mathf.Clamp01(u * 2.2f)) + Mathf.Cos(u * 14f) * 5f * Mathf.Clamp01(u * 2.2f - 0.6f);
                            mk.Git(Yon(b, a, ref yon));
                            yield return null;
                        }
                        if (!oyun.Kutlamada) oyun.Maske.Kes(oyun.Maske.KafaMerkez, 10f, 0f, 0f);
                        // If the celebration has not started, the whole head was cut again above.
                        // The code then waits at most 3 s for Kutlamada before the final 6.5 s
                        // hold.
                        var bit = Time.time;
                        while (!oyun.Kutlamada && Time.time - bit < 3f) yield return null;
                        Log("kutlama");
                        yield return Bekle(6.5f);
                    }
                    break;
                case "tokat":
                    Ver("Galaxy", "x");
                    yield return Bekle(0.1f);
                    // Sends ten Hand Hearts gifts in one event, 0.1 s after a Galaxy gift.
                    Ver("Hand Hearts", "bulut.0101", 10);
                    yield return Bekle(6f);
                    yield return Bekle(0.2f);
                    StartCoroutine(Kayit(4.5f));
                    yield return Bekle(0.25f);
                    Ver("Money Gun", "ruzgar.tv", 1);
                    yield return Bekle(4.4f);
                    break;
            }
            Log("son");
            yield return Bekle(0.3f);
            Application.Quit();
        }
    }
}
