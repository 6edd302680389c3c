/*
 * Runs an unattended pass through the game when `-otomatik` is on the command line. `Start` reads
 * the options, creates the output folder and starts `Akis`. `Akis` sends test events through
 * `Arayuz.Ornek.TestOlay`, waits fixed intervals and saves screenshots through `Cek`. Alongside
 * it, `Kes` moves the main machine around the head every frame until `Akis` stops it after the
 * celebration. Both coroutines share `enseCekildi`, so the "30_ense" shot is taken once. Progress
 * lines read their counters from `Oyun.Ornek`, and the run ends with `Application.Quit`.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ObneRex;
using UnityEngine;

namespace Berber {
    /// <summary>
    /// Oyun akışını insansız sürer: test olayları gönderir, test görüntüleri çeker.
    /// Sadece `-otomatik` ile çalışır.
    /// </summary>
    public class OtoTest : MonoBehaviour{
        /// <summary>
        /// Set to true in Start and never cleared here.
        /// </summary>
        public static bool Etkin { get; private set; }
        /// <summary>
        /// Checks only that the flag is present; `Oyun.Kur` uses it to decide whether to add this
        /// component at all.
        /// </summary>
        public static bool Istendi =>
            System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-otomatik") >= 0;
        private string klasor;
        private float sure = 120f;
        private int kare = 1;

        /// <summary>
        /// Returns the token after the flag, or the fallback when the flag is absent, is the last
        /// token, or is followed by a token starting with "-". Example: with "-otomatik -sure 60"
        /// the folder falls back to the default, and "-sure" yields "60".
        /// </summary>
        private static string Arg(string ad, string vars) {
            string[] a = System.Environment.GetCommandLineArgs();
            int i = System.Array.IndexOf(a, ad);
            return i >= 0 && i + 1 < a.Length && !a[i + 1].StartsWith("-") ? a[i + 1] : vars;
        }
        private bool enseCekildi;

        private void Start() {
            Etkin = true;
            klasor = Arg("-otomatik", Path.Combine(Application.persistentDataPath, "otomatik"));
            // If the value does not parse, TryParse leaves `sure` at 0, so the bald-wait loop in
            // `Akis` ends at once.
            float.TryParse(Arg("-sure", "120"), NumberStyles.Float,
                CultureInfo.InvariantCulture, out sure);
            // An unparsable value gives 0, which the clamp raises to 1; the result is the
            // supersize factor, so 2 doubles the capture resolution.
            int.TryParse(Arg("-kare", "1"), out kare);
            kare = Mathf.Clamp(kare, 1, 4);
            Directory.CreateDirectory(klasor);
            StartCoroutine(Akis());
        }
        private void Cek(string ad) {
            string yol = Path.Combine(klasor, ad + ".png");
            ScreenCapture.CaptureScreenshot(yol, kare);
            Debug.Log("KK otomatik: görüntü " + yol);
        }
        private void Log(string s) {
            Debug.Log($"KK otomatik [{Time.time:0.0}] {s} · kalan {Oyun.Ornek.Kalan} · yedek {Oyun.Ornek.Yedek} · win {Oyun.Ornek.ParlayanKafa} · parlama {Oyun.Ornek.Parlama:0.00} · fps {Olcum.SonFps:0.0}");
        }
        /// <summary>
        /// Every gift event carries a `Jeton` of 1; the person id is the lower-cased display name.
        /// </summary>
        private static KKOlay Hediye(string ad, string kisi, int adet = 1) =>
            new KKOlay {
                Tur = "gift", HediyeAd = ad, Adet = adet, Jeton = 1,
                Kisi = new KKKisi { Id = kisi.ToLowerInvariant(), Ad = kisi, Avatar = "" }
            };
        private IEnumerator Akis() {
            Oyun oyun = Oyun.Ornek;
            yield return new WaitForSeconds(2f);
            Cek("00_menu");
            yield return new WaitForSeconds(0.5f);
            // After `TestHazir` the coroutine polls each frame until the mask reports ready, since
            // the hair counts are meaningless before that.
            Arayuz.Ornek.TestHazir();
            while (!oyun.Maske.Hazir) yield return null;
            yield return new WaitForSeconds(1f);
            Cek("01_baslangic");
            Log("başladı");

            bool yedekDene = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-yedek") >= 0;
            // yedek saç devreye girince kısa bir gecikmeyle görüntü al
            oyun.Afis += (b, a, al) => { if (b == "YEDEK SAÇ") StartCoroutine(Gec(1.2f, "45_yedek_sac")); };
            // With `-yedek`, a 5-count gift is sent before any cutting so the backup bar can be
            // captured 3.5 s later.
            if (yedekDene) {
                Arayuz.Ornek.TestOlay(Hediye("Hand Hearts", "Nazlı", 5));
                yield return new WaitForSeconds(3.5f);
                Cek("02_yedek_bar");
                Log("yedek " + oyun.Yedek);
            }
            // kesme sürerken her hediye kategorisini birer kez at
            Coroutine kesme = StartCoroutine(Kes(oyun));
            // A chat event is sent before the gift loop begins.
            Arayuz.Ornek.TestOlay(new KKOlay {
                Tur = "chat", Metin = "katıl",
                Kisi = new KKKisi { Id = "aylin", Ad = "aylin" }
            });
            // `sira` and `kisi` are paired by index and both hold 14 entries; "Rose" appears twice
            // and is always sent with a count of 3.
            string[] sira = {"Rose", "TikTok", "Finger Heart", "Rosa", "Perfume",
                             "Doughnut", "Hat and Mustache", "Hand Hearts", "Money Gun", "Corgi",
                             "Confetti", "Rose", "Lion", "Galaxy"};
            string[] kisi = {"zeynep.yt", "Emre_34", "Kaan", "Mert06", "Elif", "Burak",
                             "Ceren", "Selin", "Tolga", "Deniz", "Ece", "Can", "Aslı", "Yusuf"};
            float bas = Time.time;
            for (int i = 0; i < sira.Length; i++) {
                Arayuz.Ornek.TestOlay(Hediye(sira[i], kisi[i], sira[i] == "Rose" ? 3 : 1));
                Log("eylem " + sira[i]);
                if (sira[i] == "Money Gun") {
                    // kurma ve vuruş anları için iki ayrı çekim
                    yield return new WaitForSeconds(0.62f);
                    // The file number is 10 + index. "Money Gun" sits at index 8, giving
                    // "18a_tokat_kurma" and "18b_tokat_vurus". The waits 0.62 + 0.2 + 0.38 add up
                    // to the same 1.2 s the other gifts use.
                    Cek($"{10 + i:00}a_tokat_kurma");
                    yield return new WaitForSeconds(0.2f);
                    Cek($"{10 + i:00}b_tokat_vurus");
                    yield return new WaitForSeconds(0.38f);
                } else yield return new WaitForSeconds(1.2f);
                // Spaces are removed, so index 6 gives "16_HatandMustache". Each gift takes 1.2 +
                // 3.8 = 5 s, and the 14 gifts take 70 s in total.
                Cek($"{10 + i:00}_{sira[i].Replace(" ", "")}");
                yield return new WaitForSeconds(3.8f);
            }

            // kel olana kadar en çok `sure` saniye bekle
            while (Time.time - bas < sure) {
                if (oyun.Kel && oyun.Yedek == 0) { Log("kel"); break; }
                yield return new WaitForSeconds(1f);
            }
            // Takes the shot here if `Kes` never reached its low point before the celebration.
            if (!enseCekildi) { enseCekildi = true; Cek("30_ense"); }
            float k0 = Time.time;
            while (!oyun.Kutlamada && Time.time - k0 < 20f) yield return new WaitForSeconds(0.1f);
            Log($"kutlama başladı ({Oyun.KutlamaSuresi} sn)");
            float kb = Time.time;
            yield return new WaitForSeconds(1.5f);
            Cek("40_kutlama_bas");
            yield return new WaitForSeconds(4f);
            Cek("41_kutlama_on");
            // The machine keeps circling through the two celebration shots and stops only
            // afterwards.
            StopCoroutine(kesme);
            while (oyun.Kutlamada && Time.time - kb < 30f) yield return new WaitForSeconds(0.1f);
            Log($"kutlama bitti: {Time.time - kb:0.0} sn");
            yield return new WaitForSeconds(3f);
            Cek("42_yeni_tur");

            // The second `-yedek` check sends a 600-count gift after the new round starts, to
            // capture a large backup value.
            if (yedekDene) {
                Arayuz.Ornek.TestOlay(Hediye("Hand Hearts", "Nazlı", 600));
                yield return new WaitForSeconds(4f);
                Cek("43_on_milyon");
                Log("yedek " + oyun.Yedek);
            }

            Log("son");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }
        /// <summary>
        /// Runs as a separate coroutine, so the delayed shot does not hold up `Akis`.
        /// </summary>
        private IEnumerator Gec(float sn, string ad) {
            yield return new WaitForSeconds(sn);
            Cek(ad);
            Log(ad + " · yedek " + Oyun.Ornek.Yedek);
        }
        // makineyi kafanın etrafında döndürür; 48 sn'de tepeden enseye iner
        private IEnumerator Kes(Oyun oyun) {
            Makine mk = oyun.AnaMakine;
            float t = 0f;
            while (true) {
                t += Time.deltaTime;
                // `a` is the phase in [0,1), repeating every 48 s. `b` drops the elevation
                // linearly from 85° to -40°, and `c` turns the azimuth at 1.25 rad/s. Example: at
                // t = 24, a = 0.5 and b = 22.5°.
                float a = t % 48f / 48f;
                float b = Mathf.Lerp(85f, -40f, a) * Mathf.Deg2Rad;
                float c = t * 1.25f;
                // A unit direction built from azimuth `c` and elevation `b` is passed to
                // `Makine.Git`.
                mk.Git(new Vector3(Mathf.Sin(c) * Mathf.Cos(b), Mathf.Sin(b),
                    Mathf.Cos(c) * Mathf.Cos(b)));
                // `a` > 0.93 means more than about 44.6 s into the cycle, where the elevation is
                // below about -31°. The shot is skipped if the celebration has already begun.
                if (!enseCekildi && a > 0.93f && !oyun.Kutlamada) { enseCekildi = true; Cek("30_ense"); Log("ense taraması"); }
                yield return null;
            }
        }
    }
}
