/*
 * Turns a recognised gift action into a visible effect on the customer's head. Props fly in or tip
 * over, hair is grown or cut through the mask, and particles and sounds play before the result
 * goes to the game and the UI. Kur must run first: it sets the static instance, stores the Oyun
 * reference that the mask and camera are read from, and builds four particle systems that only
 * emit on request. Uygula checks the action, turns coins into a hair amount scaled by a per-action
 * power, and hands off to a coroutine or an instant handler. Timed effects keep absolute end times
 * that AktifEtki reports and Update expires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Berber
{
    /// <summary>
    /// Anlaşılan hediyenin dinleyiciye gösterdiği ETKİ.
    /// </summary>
    public class HediyeEylem : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur; OnDestroy clears it only while it still points at this instance, so a newer
        /// instance is not wiped.
        /// </summary>
        public static HediyeEylem Ornek;

        /// <summary>Aksiyon → {eylem adı, jeton}.</summary>
        public static readonly Dictionary<string, (string, int)> EYLEM = new Dictionary<string, (string, int)>
        {
            { "Yumak",   ("Saç Yumağı", 2000) },
            { "Tonik",   ("Tonik", 20000) },
            { "Sifirla", ("Saç Geri Geldi", 0) },
            { "Su",      ("Su", -2000) },
            { "Yumurta", ("Yumurta", -8000) },
            { "Kopuk",   ("Köpük", -15000) },
            { "Kova",    ("Kova", -30000) },
            { "Buyut",   ("Dev Makine", 0) },
            { "Kucult",  ("Mini Makine", 0) },
            { "Yardimci",("Yardımcı Makine", 0) },
            { "Cila",    ("Cila", 0) },
            { "Tokat",   ("Ense Tokadı", -20000) },
            { "WinEkle", ("+50 Parlayan Kafa", 0) },
            { "WinSil",  ("Parlayan Kafalar Silindi", 0) },
        };

        /// <summary>Bir jetonun tel karşılığı.</summary>
        public const int JETON_BASI_TEL = 5000;
        /// <summary>WinEkle eyleminde adet başına eklenen parlayan kafa.</summary>
        public const int WIN_EKLE = 50;

        /// <summary>Anlaşılan hediye adı → jeton.</summary>
        private static readonly Dictionary<string, int> JETON = new Dictionary<string, int>
        {
            { "rose", 1 }, { "tiktok", 1 }, { "fingerheart", 5 }, { "rosa", 10 },
            { "perfume", 20 }, { "doughnut", 30 }, { "hatandmustache", 99 },
            { "confetti", 100 }, { "handhearts", 100 }, { "corgi", 299 },
            { "moneygun", 500 }, { "galaxy", 1000 }, { "lion", 29999 },
        };

        /// <summary>Aksiyonun eylem adı; bilinmeyen aksiyonda null.</summary>
        public static string EylemAdi(string aksiyon)
        {
            // The null check is needed because Dictionary.TryGetValue throws on a null key. Only
            // the display name is returned; the coin value in the tuple is ignored.
            if (aksiyon == null || !EYLEM.TryGetValue(aksiyon, out (string, int) e)) return null;
            return e.Item1;
        }

        /// <summary>Gelen jeton 1'den büyükse onu döndürür; değilse hediye adından
        /// (boşluk, alt çizgi ve tire silinerek) tablodaki jetonu, o da yoksa en az 1.</summary>
        public static int JetonBul(string hediyeAd, int gelen)
        {
            // A count above 1 is trusted as given. A count of 0, 1 or below falls back to the name
            // table. Example: "Finger Heart" with gelen 1 becomes "fingerheart" and returns 5.
            if (gelen > 1) return gelen;
            // A null name becomes an empty string, which is not in the table. An unknown name with
            // gelen 0 returns Max(1, 0) = 1.
            string ad = (hediyeAd ?? "").ToLowerInvariant()
                .Replace(" ", "").Replace("_", "").Replace("-", "");
            return JETON.TryGetValue(ad, out int k) ? k : Mathf.Max(1, gelen);
        }
        /// <summary>
        /// These per-unit durations are multiplied by sureK and by the gift count when a timer is
        /// extended.
        /// </summary>
        const float MAKINE_SURE = 20f;   // her hediye +20 sn
        const float CILA_SURE = 15f;     // her hediye +15 sn
        const float YARDIMCI_SURE = 20f; // her hediye +20 sn
        /// <summary>
        /// Caps how many balls or eggs fly for one gift. The hair amount is split among them.
        /// </summary>
        const int EN_COK_UCAN = 6;       // aynı anda uçan en çok nesne

        /// <summary>Makine/Cila/Yardımcı süresini katlayan çarpan.</summary>
        float sureK = 1f;

        /// <summary>
        /// Set in Kur. Update and AktifEtki check it for null; the other methods assume Kur has
        /// already run.
        /// </summary>
        Oyun oyun;
        ParticleSystem damla;
        ParticleSystem puf;
        ParticleSystem kopukPuf;
        ParticleSystem isilti;
        /// <summary>
        /// Absolute Time.time at which the machine's size change ends. MakineOlcek extends it and
        /// Update enforces it.
        /// </summary>
        float olcekBitis;
        float cilaBitis;
        /// <summary>
        /// Non-null only while a helper machine is on screen. YardimciGit clears it when the
        /// helper's time runs out.
        /// </summary>
        Makine yardimci;
        float yardimciBitis;
        Arayuz.Etiket yardimciEtiket;
        /// <summary>
        /// Makes Tokat coroutines run one after another: each waits while this is true.
        /// </summary>
        bool tokatSuruyor;
        /// <summary>
        /// Countdown between polish sparkles. It only decreases while polish is active.
        /// </summary>
        float isiltiSayac;

        /// <summary>
        /// Both are read through oyun on every access, so they fail if Kur has not set oyun.
        /// </summary>
        SacMaske maske => oyun.Maske;
        Camera kam => oyun.Kamera;

        /// <summary>
        /// Sifirla ends polish early by setting cilaBitis to the current time, which makes this
        /// false at once.
        /// </summary>
        public bool CilaAcik => Time.time < cilaBitis;

        /// <summary>Süresi işleyen etkin etki ve kalan süresi; yoksa (null, 0).</summary>
        public (string, float) AktifEtki
        {
            // Reports only one effect, in priority order: polish first, then a resized machine,
            // then the helper.
            get
            {
                if (CilaAcik) return ("CİLA", cilaBitis - Time.time);
                Makine m = oyun ? oyun.AnaMakine : null;
                // Needs both a non-default scale and a running timer. Update resets the scale to 1
                // once the timer expires.
                if (m && m.Olcek != 1f && Time.time < olcekBitis)
                    return (m.Olcek > 1f ? "DEV MAKİNE" : "MİNİ MAKİNE", olcekBitis - Time.time);
                if (yardimci && Time.time < yardimciBitis)
                    return ("ÇIRAK", yardimciBitis - Time.time);
                return (null, 0f);
            }
        }

        /// <summary>
        /// Must be called before Uygula, because every effect reads the mask, the camera and the
        /// particle systems created here.
        /// </summary>
        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            Material mat = Resources.Load<Material>("Parcacik");
            // The arguments after the colour are the minimum size, maximum size and gravity
            // modifier. The last flag picks stretched rendering: drops and hair puffs stretch,
            // while foam and sparkles do not.
            damla = Parcacik("Damla", mat, new Color(0.75f, 0.88f, 1f, 0.85f), 0.004f, 0.009f, 1f, true);
            puf = Parcacik("Sac_Puf", Resources.Load<Material>("Kirpinti"), new Color(0.16f, 0.11f, 0.08f, 1f),
                0.003f, 0.006f, 0.6f, true);
            kopukPuf = Parcacik("Kopuk_Puf", mat, new Color(1f, 1f, 1f, 0.95f), 0.008f, 0.02f, 0.15f, false);
            isilti = Parcacik("Isilti", mat, new Color(1f, 0.97f, 0.85f, 1f), 0.004f, 0.012f, -0.02f, false);
        }

        void OnDestroy()
        {
            if (Ornek == this) Ornek = null;
        }

        /// <summary>Elle salınan (Emit) dünya uzaylı parçacık sistemi kurar.</summary>
        ParticleSystem Parcacik(string ad, Material m, Color renk, float enAz, float enCok, float yercekimi, bool uzun)
        {
            // The object is parented under this component, so the systems are destroyed together
            // with it.
            GameObject go = new GameObject(ad);
            go.transform.SetParent(transform, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared at once, then reconfigured. Because emission and shape stay
            // disabled, the final Play only runs the simulation, and particles appear only through
            // explicit Emit calls in Sac.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule ana = ps.main;
            ana.loop = false;
            ana.playOnAwake = false;
            // World space keeps emitted particles where they were spawned even if this object
            // moves.
            ana.simulationSpace = ParticleSystemSimulationSpace.World;
            ana.startColor = renk;
            ana.startSize = new ParticleSystem.MinMaxCurve(enAz, enCok);
            ana.gravityModifier = yercekimi;
            // Caps how many particles can be alive at once in each system.
            ana.maxParticles = 3000;
            ana.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);

            ParticleSystem.EmissionModule em = ps.emission;
            em.enabled = false;
            ParticleSystem.ShapeModule sekil = ps.shape;
            sekil.enabled = false;

            ParticleSystem.ColorOverLifetimeModule renkOmur = ps.colorOverLifetime;
            renkOmur.enabled = true;
            // Full opacity until 70% of the lifetime, then a linear fade to zero.
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f) });
            renkOmur.color = g;

            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = m;
            // Stretched particles lengthen with speed (velocityScale), which makes fast drops and
            // hair read as streaks.
            if (uzun)
            {
                r.renderMode = ParticleSystemRenderMode.Stretch;
                r.velocityScale = 0.03f;
                r.lengthScale = 1.5f;
            }
            ps.Play();
            return ps;
        }

        /// <summary>p noktasından adet kadar parçacık saçar.</summary>
        static void Sac(ParticleSystem ps, Vector3 p, Vector3 hiz, float yayilma, int adet, float omur = -1f)
        {
            // Each particle starts from default emit parameters with the position and velocity
            // overridden. Lifetime is overridden only when omur > 0, so the default -1 keeps the
            // system's random 0.6–1.2 s. Example: omur 0.5 gives 0.35–0.6 s.
            ParticleSystem.EmitParams e = default(ParticleSystem.EmitParams);
            for (int i = 0; i < adet; i++)
            {
                // A 1 cm random jitter keeps particles emitted on the same frame from stacking on
                // one spot.
                e.position = p + Random.insideUnitSphere * 0.01f;
                e.velocity = hiz + Random.insideUnitSphere * yayilma;
                if (omur > 0f) e.startLifetime = omur * Random.Range(0.7f, 1.2f);
                ps.Emit(e, 1);
            }
        }

        /// <summary>Aksiyonu uygular. Aksiyon tanınmıyorsa ya da maske hazır değilse
        /// false döner.</summary>
        public bool Uygula(string aksiyon, int adet, string ad, string avatar, int jeton = 1)
        {
            // An unknown action returns false before the mask is checked. A null action maps to an
            // empty string, which is not a key.
            if (!EYLEM.TryGetValue(aksiyon ?? "", out _)) return false;
            if (maske == null || !maske.Hazir) return false;
            // Zero or negative counts act as 1, and very large counts stop at 999.
            adet = Mathf.Clamp(adet, 1, 999);

            oyun.Girdi();
            // Per-action power and duration factors. sureK is stored in a field that MakineOlcek,
            // Yardimci and Cila read later in this same call.
            float guc = ObneRex.KKAyar.Guc(aksiyon);
            sureK = ObneRex.KKAyar.Sure(aksiyon);
            // hair = max(1, jeton) × adet × 5000 × guc, computed in double and long so it cannot
            // overflow int, then capped at Oyun.EN_COK_TEL. Example: jeton 5, adet 3, guc 1 gives
            // 75000 before the cap.
            int tel = (int)System.Math.Min(Oyun.EN_COK_TEL,
                (long)((double)Mathf.Max(1, jeton) * adet * JETON_BASI_TEL * guc));   // tel, jeton cinsinden
            // The part of a removal that exceeds the hair on the head. Example: 20000 removed with
            // 12000 present gives 8000. It is computed for every action but passed only to removal
            // handlers, which hand it to Gotur.
            int fazla = Mathf.Max(0, tel - oyun.KafadakiTel);

            switch (aksiyon)
            {
                case "Yumak":
                    // Each of up to six balls gets tel/ya, starting 0.28 s apart. Integer division
                    // drops the remainder: 10000 over 3 balls is 3333 each.
                    int ya = Mathf.Min(adet, EN_COK_UCAN);
                    for (int i = 0; i < ya; i++)
                        StartCoroutine(Yumak(tel / ya, ad, avatar, i * 0.28f));
                    break;
                case "Tonik":
                    StartCoroutine(Tonik(tel, ad, avatar));
                    break;
                case "Sifirla":
                    StartCoroutine(Sifirla(ad, avatar));
                    break;
                case "Su":
                    StartCoroutine(Su(tel, fazla, ad, avatar));
                    break;
                case "Yumurta":
                    // Only the first egg carries the overflow, so Gotur deducts it once rather
                    // than per egg.
                    int yy = Mathf.Min(adet, EN_COK_UCAN);
                    for (int i = 0; i < yy; i++)
                        StartCoroutine(Yumurta(tel / yy, i == 0 ? fazla : 0,
                            ad, avatar, i * 0.30f));
                    break;
                case "Kopuk":
                    StartCoroutine(Kopuk(tel, fazla, ad, avatar));
                    break;
                case "Kova":
                    StartCoroutine(Kova(tel, fazla, ad, avatar));
                    break;
                case "Buyut":
                    // Growing and shrinking share one timer, so a later Kucult overrides the size
                    // but extends the same countdown.
                    MakineOlcek(1.8f, adet, ad, avatar);
                    break;
                case "Kucult":
                    MakineOlcek(0.55f, adet, ad, avatar);
                    break;
                case "Yardimci":
                    Yardimci(adet, ad, avatar);
                    break;
                case "Cila":
                    Cila(adet, ad, avatar);
                    break;
                case "Tokat":
                    StartCoroutine(Tokat(tel, fazla, ad, avatar));
                    break;
                case "WinEkle":
                    // Example: adet 3 with guc 1 gives 50 × 3 = 150 shiny heads.
                    WinEkle(Mathf.RoundToInt(WIN_EKLE * adet * guc), ad);
                    break;
                case "WinSil":
                    WinSil(ad);
                    break;
            }
            // True means the action was dispatched. A coroutine can still stop early, for example
            // on a missing template or when no point is found.
            return true;
        }

        // ----- yardımcılar ---------------------------------------------------

        /// <summary>Kafaya sığmayan fazla jetonu yedekten düşer.</summary>
        void Gotur(int fazla)
        {
            // Nothing happens when there is no overflow.
            if (fazla <= 0) return;
            // Kes is called at the head centre with 10 in the argument slot where other calls pass
            // a size from Yaricap, and then the overflow is deducted through the game.
            maske.Kes(maske.KafaMerkez, 10f, 0f, 0.3f);
            oyun.YedektenDus(fazla);
        }

        /// <summary>Parlayan kafa ekler; cinlama, vın sesi ve ışıltı.</summary>
        void WinEkle(int n, string ad)
        {
            // The game records the count and name; sounds and a burst of 160 sparkles above the
            // head follow.
            oyun.WinEkle(n, ad);
            Sesler.Cal(Sesler.Cinlama(), 0.9f, 1f);
            Sesler.Cal(Sesler.Vin(), 0.6f, 1.2f);
            Sac(isilti, maske.KafaMerkez + Vector3.up * 0.12f, Vector3.up * 0.4f, 0.6f, 160, -1f);
        }

        /// <summary>Parlayan kafaları siler.</summary>
        void WinSil(string ad)
        {
            // The game clears the record; a low-pitched sound and a 120-particle hair puff follow.
            oyun.WinSil(ad);
            Sesler.Cal(Sesler.Vin(), 0.8f, 0.6f);
            Sac(puf, maske.KafaMerkez + Vector3.up * 0.1f, Vector3.up * 0.3f, 0.5f, 120, -1f);
        }

        /// <summary>Eşya kalıbının kopyasını çıkarır (gölgesiz). sar ise kopyayı
        /// döndürülüp ölçeklenmiş olarak bir kap nesnesinin altına koyar.</summary>
        GameObject Kalip(string ad, bool sar = true, float olcek = 1f)
        {
            // A direct-child lookup is tried first, then a full search of all descendants
            // including inactive ones.
            Transform k = oyun.EsyaKaliplari ? oyun.EsyaKaliplari.Find(ad) : null;
            if (!k)
                foreach (Transform t in oyun.EsyaKaliplari.GetComponentsInChildren<Transform>(true))
                    if (t.name == ad)
                    {
                        k = t;
                        break;
                    }
            // A missing template logs a warning and returns null. Every caller checks for this and
            // aborts.
            if (!k) { Debug.LogWarning("KK: kalıp yok " + ad); return null; }
            // The clone has no parent and is activated, since templates found through the
            // inactive-inclusive search may themselves be inactive.
            GameObject o = Object.Instantiate(k.gameObject);
            o.name = ad;
            o.SetActive(true);
            foreach (Renderer r in o.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Unwrapped clones are used where the object needs its own components, as the helper
            // machine does.
            if (!sar) return o;

            // Callers move, rotate and scale the wrapper. The model inside keeps its 90° X turn
            // and the template scale, so wrapper scale animations from 0 to 1 do not disturb the
            // template size.
            GameObject kap = new GameObject(ad + "_Kap");
            o.transform.SetParent(kap.transform, false);
            o.transform.localPosition = Vector3.zero;
            o.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            o.transform.localScale = Vector3.one * olcek;
            return kap;
        }

        /// <summary>Kafadan kameraya doğru birim yön.</summary>
        Vector3 KameraYonu => (kam.transform.position - maske.KafaMerkez).normalized;

        /// <summary>Eylem noktası. Verilmezse yakın nokta kafanın kameraya bakan üst
        /// tarafında rastgele seçilir; sacli=false ise kel alanda, true ise saçlı
        /// alanda en yakın nokta aranır.</summary>
        bool Nokta(bool sacli, out Vector3 p, out Vector3 n, Vector3? yakin = null)
        {
            // Because ?? binds looser than +, the whole sum is the fallback. The seed lies 0.1
            // from the head centre along a mix of the camera direction (0.6) and up (0.8), plus up
            // to 0.05 of random offset. The mask then looks for the nearest bald or hairy point,
            // and the result tells whether one was found.
            Vector3 nokta = yakin ?? maske.KafaMerkez
                + (KameraYonu * 0.6f + Vector3.up * 0.8f).normalized * 0.1f
                + Random.insideUnitSphere * 0.05f;
            if (!sacli)
                return maske.KelNokta(nokta, 0.03f, out p, out n);
            return maske.SacliNokta(nokta, 0.03f, out p, out n);
        }

        /// <summary>Uzatma noktası: makine kesiyorsa temas noktası, değilse kel
        /// alanda bir nokta; o da bulunamazsa kafanın üstü.</summary>
        void UzatmaHedefi(out Vector3 p, out Vector3 n)
        {
            // While the machine is cutting, the ray starts 0.2 outside the contact point and
            // points at the head centre. It is 0.4 long and hits only the head layer, so the point
            // lands on the head surface.
            Makine m = oyun.AnaMakine;
            if (m && m.Kesiyor)
            {
                if (Physics.Raycast(
                        m.Temas + (m.Temas - maske.KafaMerkez).normalized * 0.2f,
                        (maske.KafaMerkez - m.Temas).normalized, out RaycastHit u, 0.4f,
                        1 << Makine.KAFA_KATMANI))
                {
                    p = u.point;
                    n = u.normal;
                    return;
                }
            }
            // If no bald point is found, the fallback is 0.1 above the head centre with an upward
            // normal.
            if (!Nokta(false, out p, out n)) { p = maske.KafaMerkez + Vector3.up * 0.1f; n = Vector3.up; }
        }

        /// <summary>
        /// The launch point is 0.25 ahead of the camera and 0.12 below it. With sag ±1.2 it sits
        /// 0.192 to either side.
        /// </summary>
        Vector3 GirisNoktasi(float sag) =>
            kam.transform.position + kam.transform.forward * 0.25f + kam.transform.right * (0.16f * sag)
            - kam.transform.up * 0.12f;

        /// <summary>Uçan nesne yayı: düz gitmez, yukarı kavis çizer.</summary>
        static Vector3 Yay(Vector3 a, Vector3 b, float t, float yukseklik)
        {
            // The lift 4t(1−t)·h is zero at both ends and peaks at h when t is 0.5. Example: h
            // 0.12 at t 0.25 adds 0.09.
            Vector3 p = Vector3.Lerp(a, b, t);
            return p + Vector3.up * (4f * t * (1f - t) * yukseklik);
        }

        void Yaz(Vector3 p, string ad, string avatar, int tel)
        {
            // Skipped when the UI is absent. Removals pass a negative amount and polish passes 0.
            if (Arayuz.Ornek) Arayuz.Ornek.Seri(p, ad, avatar, tel);
        }

        // ----- Eylemler ------------------------------------------------------

        IEnumerator Yumak(int tel, string ad, string avatar, float gecikme)
        {
            // The target is chosen after the delay, so each staggered ball picks its own spot from
            // the hair at that moment.
            if (gecikme > 0f) yield return new WaitForSeconds(gecikme);
            GameObject go = Kalip("Sac_Yumagi", true, 0.42f);
            if (!go) yield break;
            UzatmaHedefi(out Vector3 hp, out Vector3 hn);

            // Random.Range(-1, 1) < 0 is a coin flip between the left and right launch points.
            Vector3 bas = GirisNoktasi(Random.Range(-1f, 1f) < 0f ? -1.2f : 1.2f);
            Vector3 hedef = hp + hn * 0.02f;
            // Only the undelayed ball, index 0, gets a name label, so several balls show one
            // label.
            Arayuz.Etiket et = Arayuz.Ornek && gecikme <= 0f
                ? Arayuz.Ornek.EtiketEkle(go.transform, ad, avatar, 0.035f, 30f) : null;
            const float sure = 0.85f;
            float t = 0f;
            Vector3 don = Random.onUnitSphere * 900f;                  // yumak dönerek uçar
            go.transform.localScale = Vector3.one;
            while (t < 1f)
            {
                t += Time.deltaTime / sure;
                // The clamp holds the ball on the target when t overshoots 1 on the last frame.
                go.transform.position = Yay(bas, hedef, Mathf.Clamp01(t), 0.12f);
                go.transform.Rotate(don * Time.deltaTime, Space.World);
                yield return null;
            }
            et?.Birak(0.4f);

            // While polish is active, a ball adds no hair and records no customer event; it only
            // sparkles on impact.
            if (CilaAcik)
            {
                Sesler.Cal(Sesler.Cinlama(), 0.4f, 1.6f);
                Sac(isilti, hp, hn * 0.3f, 0.3f, 14, -1f);
            }
            else
            {
                // The growth radius comes from the fraction tel / TOPLAM_TEL, converted by the
                // mask.
                oyun.SacGeldi(tel);
                maske.Uzat(hp, maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL), 1f, 0.45f);
                Sesler.Cal(Sesler.Pof(), 0.75f, 1f);
                Sac(puf, hp, hn * 0.4f, 0.35f, 40);
                Yaz(hp, ad, avatar, tel);
                oyun.MusteriOlay("yumak");
            }

            // Yumak değdikten sonra sekip düşerek küçülür
            Vector3 v = hn * 0.6f + Random.insideUnitSphere * 0.4f + kam.transform.right * 0.3f;
            // The bounce lasts about 1.1 s. Scale = clamp(1.3 − k) stays 1 until k reaches 0.3 and
            // is about 0.2 when the ball is destroyed.
            float k = 0f;
            while (k < 1.1f)
            {
                k += Time.deltaTime;
                v += Physics.gravity * Time.deltaTime;
                go.transform.position += v * Time.deltaTime;
                go.transform.Rotate(don * 0.5f * Time.deltaTime, Space.World);
                go.transform.localScale = Vector3.one * Mathf.Clamp01(1.3f - k);
                yield return null;
            }
            Object.Destroy(go);
        }

        IEnumerator Tonik(int tel, string ad, string avatar)
        {
            GameObject go = Kalip("Tonik", true, 0.55f);
            if (!go) yield break;
            UzatmaHedefi(out Vector3 hp, out Vector3 hn);

            Transform tr = go.transform;
            // Şişe, temas noktasının kameraya göre bulunduğu yandan gelir
            float yanT = Vector3.Dot(hp - maske.KafaMerkez, kam.transform.right) >= 0 ? 1 : -1;
            Vector3 ust = hp + Vector3.up * 0.05f + kam.transform.right * (0.11f * yanT)
                          - kam.transform.forward * 0.02f;
            Arayuz.Etiket et = Arayuz.Ornek ? Arayuz.Ornek.EtiketEkle(tr, ad, avatar, 0.16f, 30f) : null;

            // 1) yandan gel, sonra devir
            tr.rotation = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(kam.transform.forward, Vector3.up), Vector3.up);
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.45f;
                // The bottle slides in from 0.2 further out over 0.45 s and reaches full size
                // halfway through.
                tr.position = Vector3.Lerp(
                    ust + kam.transform.right * (0.2f * yanT), ust,
                    Mathf.SmoothStep(0f, 1f, t));
                tr.localScale = Vector3.one * Mathf.Clamp01(t * 2f);
                yield return null;
            }
            Quaternion r0 = tr.rotation;
            // Tips 125° about the camera's backward axis. The sign follows the side, so the pour
            // mirrors for left and right.
            Quaternion r1 = Quaternion.AngleAxis(125f * yanT, -kam.transform.forward) * r0;
            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.4f;
                tr.rotation = Quaternion.Slerp(r0, r1, Mathf.SmoothStep(0f, 1f, t));
                yield return null;
            }
            Sesler.Cal(Sesler.Likirti(), 0.8f, 1f);                    // devirirken likirti

            // 2) tonik akarken saç büyür
            float rMax = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
            const float sure = 1.6f;
            // Polish is checked here once for the hair count. The growth steps in the loop recheck
            // it on every tick.
            if (!CilaAcik) oyun.SacGeldi(tel);
            t = 0f;
            float sayac = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / sure;
                sayac -= Time.deltaTime;

                // Şişe ağzından kafaya damla
                Vector3 w = tr.TransformPoint(new Vector3(0f, 0.132f, 0f));
                // Three drops per frame leave from a point in the bottle's local space, aimed at
                // the target with a 0.5 s life.
                Sac(damla, w, (hp - w).normalized * 0.4f, 0.05f, 3, 0.5f);

                // Grows every 0.08 s. The radius goes from 0.01 to rMax and the third argument
                // from 0.4 to 1 over the 1.6 s pour.
                if (sayac <= 0f && !CilaAcik)
                {
                    sayac = 0.08f;
                    float rc = Mathf.Lerp(0.01f, rMax, t);
                    maske.Uzat(hp, rc, Mathf.Lerp(0.4f, 1f, t), 0.5f);
                }
                yield return null;
            }

            if (CilaAcik)
            {
                Sesler.Cal(Sesler.Cinlama(), 0.4f, 1.6f);
                Sac(isilti, hp, hn * 0.3f, 0.3f, 30, -1f);
            }
            else
            {
                Yaz(hp, ad, avatar, tel);
                Sac(puf, hp, hn * 0.3f, 0.4f, 60);
                oyun.MusteriOlay("tonik");
            }
            et?.Birak(0.3f);

            // Şişe yukarı çekilip küçülerek kaybolur
            t = 0f;
            // Rises at 0.5 per second while shrinking to zero over 0.5 s.
            while (t < 1f)
            {
                t += Time.deltaTime / 0.5f;
                tr.position += Vector3.up * Time.deltaTime * 0.5f;
                tr.localScale = Vector3.one * (1f - t);
                yield return null;
            }
            Object.Destroy(go);
        }

        /// <summary>
        /// Has no animation; the yield break only makes it a coroutine like the other dispatched
        /// handlers.
        /// </summary>
        IEnumerator Sifirla(string ad, string avatar)
        {
            Sesler.Cal(Sesler.Vin(), 0.6f, 0.7f);
            Sac(puf, maske.KafaMerkez + Vector3.up * 0.1f, Vector3.up * 0.3f, 0.5f, 120, -1f);
            // Cila açıksa söner
            if (CilaAcik)
            {
                // Ends polish on the spot by moving its end time to now.
                cilaBitis = Time.time;
                Sesler.Cal(Sesler.Cinlama(), 0.5f, 1.4f);
            }
            oyun.Sifirla();
            // The reported amount is TOPLAM_TEL minus the head hair read after oyun.Sifirla has
            // run.
            Yaz(maske.KafaMerkez + Vector3.up * 0.12f, ad, avatar, Oyun.TOPLAM_TEL - oyun.KafadakiTel);
            oyun.MusteriOlay("sifirla");
            yield break;
        }

        IEnumerator Su(int tel, int fazla, string ad, string avatar)
        {
            GameObject go = Kalip("Puskurtucu", true, 0.6f);
            if (!go) yield break;
            // Without a hairy point, the prop is destroyed and nothing is counted or reported.
            if (!Nokta(true, out Vector3 hp, out Vector3 hn)) { Object.Destroy(go); yield break; }

            Transform tr = go.transform;
            // Püskürtücü, noktanın kameraya göre bulunduğu yandan gelir
            float yan = Vector3.Dot(hp - maske.KafaMerkez, kam.transform.right) >= 0 ? 1 : -1;
            Vector3 yer = hp + hn * 0.08f + kam.transform.right * (0.09f * yan) + Vector3.up * 0.02f;
            Vector3 a = (hp - yer).normalized;
            tr.rotation = Quaternion.LookRotation(-a, Vector3.up);
            Arayuz.Etiket et = Arayuz.Ornek
                ? Arayuz.Ornek.EtiketEkle(tr, ad, avatar, 0.14f, 30f) : null;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.35f;
                tr.position = Vector3.Lerp(yer + kam.transform.right * 0.15f * yan, yer,
                    Mathf.SmoothStep(0f, 1f, t));
                tr.localScale = Vector3.one * Mathf.Clamp01(t * 1.5f);
                yield return null;
            }

            // Üç su jeti: her biri saçtan bir parça keser
            float r = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
            // Three jets. Each waits 0.22 s after spraying, cuts with a growing radius (0.75r,
            // 0.87r, 0.99r) at a centre jittered within 0.3r, then waits 0.2 s.
            for (int i = 0; i < 3; i++)
            {
                Sesler.Cal(Sesler.Fis(), 0.55f, 1.25f);
                // The local nozzle offset is scaled by 0.6, the same factor given to Kalip for
                // this template.
                Vector3 w = tr.TransformPoint(new Vector3(0f, 0.189f, -0.054f) * 0.6f);   // ağız
                Sac(damla, w, (hp - w).normalized * 1.6f, 0.25f, 50, 0.5f);
                yield return new WaitForSeconds(0.22f);
                maske.Kes(hp + Random.insideUnitSphere * r * 0.3f, r * (0.75f + i * 0.12f), 0f, 0.4f);
                Sac(damla, hp, hn * 0.6f, 0.4f, 25, 0.7f);
                Sac(puf, hp, hn * 0.25f - Vector3.up * 0.1f, 0.2f, 20);
                yield return new WaitForSeconds(0.2f);
            }

            Sesler.Cal(Sesler.Sicrama(), 0.6f, 1f);
            // Reporting, overflow deduction and the customer event all happen only after every jet
            // has cut.
            Yaz(hp, ad, avatar, -tel);
            Gotur(fazla);
            oyun.MusteriOlay("su");
            et?.Birak(0.3f);

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.35f;
                tr.localScale = Vector3.one * (1f - t);
                yield return null;
            }
            Object.Destroy(go);
        }

        IEnumerator Yumurta(int tel, int fazla, string ad, string avatar, float gecikme)
        {
            if (gecikme > 0f) yield return new WaitForSeconds(gecikme);
            GameObject go = Kalip("Yumurta", true, 1f);
            if (!go) yield break;
            // If no hairy point exists, the egg is destroyed before its flight.
            if (!Nokta(true, out Vector3 hp, out Vector3 hn)) { Object.Destroy(go); yield break; }

            Vector3 bas = GirisNoktasi(Random.value < 0.5f ? -1.2f : 1.2f);
            Arayuz.Etiket et = Arayuz.Ornek
                ? Arayuz.Ornek.EtiketEkle(go.transform, ad, avatar, 0.07f, 30f) : null;
            float t = 0f;
            Vector3 don = Random.onUnitSphere * 600f;                  // savruluyor
            while (t < 1f)
            {
                t += Time.deltaTime / 0.75f;
                go.transform.position = Yay(bas, hp + hn * 0.02f, Mathf.Clamp01(t), 0.1f);
                go.transform.Rotate(don * Time.deltaTime, Space.World);
                yield return null;
            }
            // The flying egg disappears on impact and its label is released with no delay.
            Object.Destroy(go);
            et?.Birak(0f);

            // Çatlama: kırık yumurta saçın üstünde kalır, akarken saçı keser
            Sesler.Cal(Sesler.Catirti(), 0.85f, 1f);                   // çatlayan yumurta
            // The cracked egg is optional. It sits 4 mm off the surface, aligned to the normal,
            // with a random spin about it.
            GameObject kirik = Kalip("Yumurta_Kirik", true, 1f);
            if (kirik)
            {
                kirik.transform.position = hp + hn * 0.004f;
                kirik.transform.rotation = Quaternion.FromToRotation(Vector3.up, hn)
                                           * Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                kirik.transform.localScale = Vector3.one * 0.75f;
            }
            float r = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
            // The first cut is 0.6r; the slide below widens it to r.
            maske.Kes(hp, r * 0.6f, 0f, 0.5f);
            Sac(puf, hp, hn * 0.3f, 0.3f, 50);
            Yaz(hp, ad, avatar, -tel);
            Gotur(fazla);
            oyun.MusteriOlay("yumurta");

            t = 0f;
            // Down is projected onto the surface plane. If the normal points straight up, the
            // projection is zero and normalizing leaves it zero, so the trail stays in place.
            Vector3 akis = Vector3.ProjectOnPlane(Vector3.down, hn).normalized;
            while (t < 1f)
            {
                // Over 1.8 s the centre moves 3 cm and the cut radius grows from 0.6r to r,
                // carrying the shell with it.
                t += Time.deltaTime / 1.8f;                              // aşağı akarken iz genişler
                Vector3 c = hp + akis * (0.03f * t);
                maske.Kes(c, Mathf.Lerp(r * 0.6f, r, t), 0f, 0.5f);
                if (kirik) kirik.transform.position = c + hn * 0.004f;
                yield return null;
            }
            // The shell stays for 1.2 s, then shrinks away over 0.5 s.
            yield return new WaitForSeconds(1.2f);
            if (kirik)
            {
                t = 0f;
                while (t < 1f)
                {
                    t += Time.deltaTime / 0.5f;
                    kirik.transform.localScale = Vector3.one * 0.75f * (1f - t);
                    yield return null;
                }
                Object.Destroy(kirik);
            }
        }

        IEnumerator Kopuk(int tel, int fazla, string ad, string avatar)
        {
            GameObject kutu = Kalip("Kopuk", true, 0.6f);
            GameObject yigin = Kalip("Kopuk_Yigin", true, 1f);
            // Both templates are required; if one is missing, the other is destroyed so nothing is
            // left behind.
            if (!kutu || !yigin) { if (kutu) Object.Destroy(kutu); if (yigin) Object.Destroy(yigin); yield break; }
            if (!Nokta(true, out Vector3 hp, out Vector3 hn)) { Object.Destroy(kutu); Object.Destroy(yigin); yield break; }

            Transform tr = kutu.transform;
            // Kutu kafanın yanında, ağzı kafaya bakıyor
            float yan = Vector3.Dot(hp - maske.KafaMerkez, kam.transform.right) >= 0 ? 1 : -1;
            Vector3 yer = hp + hn * 0.07f + kam.transform.right * (0.08f * yan) + Vector3.up * 0.04f;
            // The box faces horizontally away from the hit point, with a slight upward tilt.
            tr.rotation = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(-(hp - yer), Vector3.up).normalized
                + Vector3.up * 0.01f, Vector3.up);
            tr.position = yer;
            tr.localScale = Vector3.zero;
            Arayuz.Etiket et = Arayuz.Ornek
                ? Arayuz.Ornek.EtiketEkle(tr, ad, avatar, 0.15f, 30f) : null;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.3f;
                tr.localScale = Vector3.one * Mathf.SmoothStep(0f, 1f, t);
                yield return null;
            }

            Transform yt = yigin.transform;
            yt.SetPositionAndRotation(hp, Quaternion.FromToRotation(Vector3.up, hn));
            yt.localScale = Vector3.zero;
            float r = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
            // The pile's scale is proportional to the cut radius. Example: r 0.022 gives a scale
            // of 0.5.
            float olcek = r / 0.044f;
            Sesler.Cal(Sesler.Fis(), 0.7f, 0.85f);                     // köpüğün fışkırması
            t = 0f;
            float sayac = 0f;
            // Over 1.1 s the pile grows and a cut is made every 0.1 s, widening from 0.3r to
            // 0.95r.
            while (t < 1f)
            {
                t += Time.deltaTime / 1.1f;
                sayac -= Time.deltaTime;
                Vector3 w = tr.TransformPoint(new Vector3(0f, 0.203f, -0.03f) * 0.6f);   // ağız
                Sac(kopukPuf, w, (hp - w).normalized * 0.9f, 0.08f, 2, 0.35f);
                yt.localScale = Vector3.one * olcek * Mathf.SmoothStep(0f, 1f, t);
                if (sayac <= 0f)
                {
                    sayac = 0.1f;
                    maske.Kes(hp, r * Mathf.Lerp(0.3f, 0.95f, t), 0f, 0.45f);
                }
                yield return null;
            }

            Yaz(hp, ad, avatar, -tel);
            Gotur(fazla);
            oyun.MusteriOlay("kopuk");
            et?.Birak(0.3f);

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.3f;
                tr.localScale = Vector3.one * (1f - t);
                yield return null;
            }
            // The box leaves first. The pile stays 2.2 s, then shrinks over 0.8 s while dropping
            // single foam particles.
            Object.Destroy(kutu);

            // Köpük bir süre kalır, sonra küçülerek kaybolur
            yield return new WaitForSeconds(2.2f);
            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.8f;
                yt.localScale = Vector3.one * olcek * (1f - Mathf.SmoothStep(0f, 1f, t));
                Sac(kopukPuf, hp + Random.insideUnitSphere * r * 0.5f,
                    Vector3.down * 0.2f, 0.1f, 1, 0.5f);
                yield return null;
            }
            Object.Destroy(yigin);
        }

        IEnumerator Tokat(int tel, int fazla, string ad, string avatar)
        {
            // Tokatlar sırayla: öncekinin bitmesi beklenir
            while (tokatSuruyor) yield return null;
            // The flag is set after the wait. The finally block clears it on every exit from the
            // try, including the yield break when the template is missing.
            tokatSuruyor = true;
            try
            {
                GameObject go = Kalip("El", true, 1f);
                if (!go) yield break;
                Transform tr = go.transform;

                // Temas noktası: kafanın arka-alt tarafı (ense)
                tr.localScale = Vector3.zero;
                Vector3 kafa = maske.KafaMerkez;
                Vector3 arka = oyun.ArkaYon;
                // The vertical part of the approach direction, from the mask's lower bound plus
                // 0.1, clamped to [-0.6, -0.1] so the hand comes from below the back of the head.
                float ty = Mathf.Clamp(maske.AltSinir + 0.1f, -0.6f, -0.1f);
                // The horizontal part sqrt(1 − ty²) keeps the mix close to unit length. Example:
                // ty −0.3 gives 0.954 toward the back.
                Vector3 gelis = (arka * Mathf.Sqrt(1f - ty * ty) + Vector3.up * ty).normalized;
                Vector3 P, n;
                // A ray runs inward from 0.4 out along the approach direction on the head layer.
                // On a miss, a point 0.1 out is used with the approach direction as its normal.
                if (Physics.Raycast(kafa + gelis * 0.4f, -gelis, out RaycastHit vur, 0.4f, 1 << Makine.KAFA_KATMANI))
                {
                    P = vur.point; n = vur.normal;
                }
                else { P = kafa + gelis * 0.1f; n = gelis; }
                // Snaps to the nearest hairy point only if it lies within 35° of the hit as seen
                // from the head centre.
                if (maske.SacliNokta(P, 0.03f, out Vector3 q, out Vector3 qn)
                    && Vector3.Angle(q - kafa, P - kafa) < 35f) { P = q; n = qn; }

                oyun.Plan(2.8f, 0f, 10f);

                yield return new WaitForSeconds(0.25f);
                Vector3 sag = kam.transform.right;
                // The hand's forward is camera-left tilted up, flattened onto the surface plane;
                // its up axis is the inward normal.
                Vector3 g = Vector3.ProjectOnPlane(-sag + Vector3.up * 0.25f, n).normalized;
                Vector3 temas = P + n * 0.022f;
                Quaternion temasR = Quaternion.LookRotation(g, -n);
                // The wind-up pose sits 0.3 to the camera's right, 0.2 off the surface and 0.06
                // higher, yawed −55° from the contact pose.
                Vector3 bas = temas + sag * 0.3f + n * 0.2f + Vector3.up * 0.06f;
                Quaternion basR = Quaternion.AngleAxis(-55f, Vector3.up) * temasR;

                Arayuz.Etiket et = Arayuz.Ornek
                    ? Arayuz.Ornek.EtiketEkle(tr, ad, avatar, 0.12f, 30f) : null;
                // El belirir ve biraz geri çekilir
                float t = 0f;
                // Appears over 0.45 s and drifts 0.06 further right, reaching full size at 40% of
                // the way.
                while (t < 1f)
                {
                    t += Time.deltaTime / 0.45f;
                    float s = Mathf.SmoothStep(0f, 1f, t);
                    tr.position = bas + sag * 0.06f * s;
                    tr.rotation = basR;
                    tr.localScale = Vector3.one * Mathf.Clamp01(t * 2.5f);
                    yield return null;
                }
                // Hızlanarak temasa iner
                Vector3 cek = bas + sag * 0.06f;
                t = 0f;
                // The strike takes 0.11 s with a t² ease-in. Position and rotation are then set
                // exactly, since t may have overshot.
                while (t < 1f)
                {
                    t += Time.deltaTime / 0.11f;
                    float u = t * t;
                    tr.position = Vector3.Lerp(cek, temas, u);
                    tr.rotation = Quaternion.Slerp(basR, temasR, u);
                    yield return null;
                }
                tr.position = temas;
                tr.rotation = temasR;

                Sesler.Cal(Sesler.Tokat(), 1f, Random.Range(0.95f, 1.08f));
                Sac(puf, P, n * 0.5f + Vector3.up * 0.25f, 0.35f, 90, 0.9f);
                float r = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
                Vector3 yatay = Vector3.Cross(n, Vector3.up).normalized;
                // Three cuts along the horizontal tangent at offsets 0 and ±0.5r, each raised
                // 0.25r, each with radius 0.8r.
                foreach (float u in new[] { 0f, -0.5f, 0.5f })
                    maske.Kes(P + yatay * (r * u) + Vector3.up * (r * 0.25f), r * 0.8f, 0f, 0.4f);

                Yaz(P, ad, avatar, -tel);
                Gotur(fazla);
                oyun.MusteriOlay("tokat");

                // The head shake runs alongside the hand's retreat.
                StartCoroutine(KafaSarsil(P, arka));
                yield return new WaitForSeconds(0.12f);
                et?.Birak(0.3f);

                // El geri çekilip küçülerek kaybolur
                t = 0f;
                // Pulls back over 0.4 s. Scale stays 1 for the first half, then shrinks linearly
                // to 0.
                while (t < 1f)
                {
                    t += Time.deltaTime / 0.4f;
                    float s = Mathf.SmoothStep(0f, 1f, t);
                    tr.position = Vector3.Lerp(temas, bas + sag * 0.1f, s);
                    tr.rotation = Quaternion.Slerp(temasR, basR, s);
                    tr.localScale = Vector3.one * (1f - Mathf.Clamp01((t - 0.5f) * 2f));
                    yield return null;
                }
                Object.Destroy(go);
            }
            finally
            {
                tokatSuruyor = false;
            }
        }

        /// <summary>Vurulunca müşterinin başı ensenin altındaki bir pivot etrafında sallanır.</summary>
        IEnumerator KafaSarsil(Vector3 ense, Vector3 arka)
        {
            // The customer is found by object name. If none exists, the shake does nothing.
            GameObject kafa = GameObject.Find("Musteri");
            if (!kafa) yield break;
            Transform t0 = kafa.transform;
            Vector3 p0 = t0.position;
            Quaternion r0 = t0.rotation;
            // The pivot sits 0.12 below the impact point, so the head rocks about a point under
            // it.
            Vector3 pivot = ense - Vector3.up * 0.12f;
            Vector3 eksen = Vector3.Cross(arka, Vector3.up).normalized;  // öne-arkaya
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.45f;
                // A half sine with a 7° peak finishes at t ≈ 0.455, damped by (1 − 0.6t), and
                // after t 0.45 it also ramps linearly to zero. Example: t 0.227 gives 7 × 1 ×
                // 0.864 ≈ 6°.
                float a = 7f * Mathf.Sin(Mathf.PI * Mathf.Min(1f, t * 2.2f))
                          * (1f - t * 0.6f)
                          * (t < 0.45f ? 1f : Mathf.Max(0f, 1f - (t - 0.45f) / 0.55f));
                // The original pose is restored each frame before rotating, so the angle applies
                // absolutely instead of accumulating.
                t0.SetPositionAndRotation(p0, r0);
                t0.RotateAround(pivot, eksen, a);
                yield return null;
            }
            t0.SetPositionAndRotation(p0, r0);
        }

        /// <summary>Kova: kafanın üstünde devrilir, dökülen su saçı keser.</summary>
        IEnumerator Kova(int tel, int fazla, string ad, string avatar)
        {
            GameObject go = Kalip("Kova", true, 0.32f);
            if (!go) yield break;
            // The hairy-point search is seeded near the crown, slightly toward the camera, instead
            // of at a random spot.
            if (!Nokta(true, out Vector3 hp, out Vector3 hn,
                maske.KafaMerkez + Vector3.up * 0.1f + KameraYonu * 0.04f))
            { Object.Destroy(go); yield break; }
            Transform tr = go.transform;
            // The bucket hangs 0.13 above the head centre and 0.15 to the camera's left, sliding
            // in from 0.2 further left.
            Vector3 ust = maske.KafaMerkez + Vector3.up * 0.13f
                          - kam.transform.right * 0.15f;
            tr.rotation = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(kam.transform.forward, Vector3.up), Vector3.up);
            Arayuz.Etiket et = Arayuz.Ornek
                ? Arayuz.Ornek.EtiketEkle(tr, ad, avatar, 0.17f, 30f) : null;

            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.5f;
                tr.position = Vector3.Lerp(ust - kam.transform.right * 0.2f, ust,
                    Mathf.SmoothStep(0f, 1f, t));
                tr.localScale = Vector3.one * Mathf.Clamp01(t * 2f);
                yield return null;
            }
            Quaternion r0 = tr.rotation;
            // Tips −115° about the camera's forward axis. Unlike the tonic, the direction is
            // fixed.
            Quaternion r1 = Quaternion.AngleAxis(-115f, kam.transform.forward) * r0;
            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.45f;
                tr.rotation = Quaternion.Slerp(r0, r1, Mathf.SmoothStep(0f, 1f, t));
                yield return null;
            }
            Sesler.Cal(Sesler.Dokulme(), 0.9f, 1f);

            // Dökülürken kesilen alan büyür
            float rMax = maske.Yaricap(tel / (float)Oyun.TOPLAM_TEL);
            t = 0f;
            float sayac = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 1.3f;
                sayac -= Time.deltaTime;
                // The lip offset is scaled by 0.32, the same factor passed to Kalip for this
                // template.
                Vector3 w = tr.TransformPoint(new Vector3(0.14f, 0.27f, 0f) * 0.32f);
                Sac(damla, w + Random.insideUnitSphere * 0.03f,
                    (maske.KafaMerkez + Vector3.up * 0.1f - w).normalized * 0.8f, 0.2f, 12, 0.9f);
                // Every 0.08 s of the 1.3 s pour, a cut grows from 0.3 to 1 times rMax and falling
                // hair is emitted.
                if (sayac <= 0f)
                {
                    sayac = 0.08f;
                    maske.Kes(hp, rMax * Mathf.Lerp(0.3f, 1f, t), 0f, 0.4f);
                    Sac(puf, hp + Random.insideUnitSphere * rMax * 0.5f,
                        Vector3.down * 0.3f, 0.3f, 8, -1f);
                }
                yield return null;
            }

            Sesler.Cal(Sesler.Sicrama(), 0.7f, 0.8f);
            Yaz(hp, ad, avatar, -tel);
            Gotur(fazla);
            oyun.MusteriOlay("kova");
            et?.Birak(0.4f);

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.5f;
                tr.position += Vector3.up * Time.deltaTime * 0.6f;
                tr.localScale = Vector3.one * (1f - t);
                yield return null;
            }
            Object.Destroy(go);
        }

        // ----- Ortak eylemler ------------------------------------------------

        void MakineOlcek(float o, int adet, string ad, string avatar)
        {
            // Without a main machine, the gift has no effect at all, not even sound or a customer
            // event.
            Makine m = oyun.AnaMakine;
            if (!m) return;
            m.Olcek = o;
            // The end time is max(end, now) + 20 · sureK · adet, capped at now + 60. Example: 10 s
            // left with adet 2 gives 50 s; adet 3 would give 70 and is capped at 60.
            olcekBitis = Mathf.Max(olcekBitis, Time.time) + MAKINE_SURE * sureK * adet;
            olcekBitis = Mathf.Min(olcekBitis, Time.time + 60f);   // en çok 60 sn
            Sesler.Cal(Sesler.Vin(), 0.6f, o > 1 ? 0.7f : 1.6f);
            // This label lasts 3 s, not for the whole effect.
            if (Arayuz.Ornek) Arayuz.Ornek.EtiketEkle(m.transform, ad, avatar, 0.12f, 3f);
            oyun.MusteriOlay(o > 1 ? "buyut" : "kucult");
        }

        void Yardimci(int adet, string ad, string avatar)
        {
            // The helper is built once from an unwrapped clone. Later gifts only extend its timer.
            if (!yardimci)
            {
                GameObject kalip = Kalip("Yardimci_Makine", false);
                if (!kalip) return;
                kalip.transform.position = maske.KafaMerkez + kam.transform.right * 0.22f
                                           + Vector3.up * 0.16f + KameraYonu * 0.05f;
                kalip.transform.rotation = Quaternion.LookRotation(-kam.transform.right, Vector3.up);
                yardimci = kalip.AddComponent<Makine>();
                yardimci.yardimci = true;
                yardimci.Kur(kam, Resources.Load<Material>("Kirpinti"));
                // Starting at now keeps the max below from reusing a stale end time left by an
                // earlier helper.
                yardimciBitis = Time.time;
            }
            // Same extension rule as the machine, but the 60 s cap is scaled by sureK. Example:
            // sureK 1, adet 2 on a fresh helper gives now + 40.
            yardimciBitis = Mathf.Min(Mathf.Max(yardimciBitis, Time.time) + YARDIMCI_SURE * sureK * adet, Time.time + 60f * sureK);

            // The old label is released at once, and the new label's lifetime matches the helper's
            // remaining time.
            yardimciEtiket?.Birak(0);
            if (Arayuz.Ornek)
                yardimciEtiket = Arayuz.Ornek.EtiketEkle(yardimci.transform, ad, avatar, 0.1f, yardimciBitis - Time.time);
            Sesler.Cal(Sesler.Vin(), 0.5f, 1.2f);
            oyun.MusteriOlay("yardimci");
        }

        void Cila(int adet, string ad, string avatar)
        {
            // Uses the same extension and sureK-scaled cap as the helper, with 15 s per unit.
            cilaBitis = Mathf.Min(Mathf.Max(cilaBitis, Time.time) + CILA_SURE * sureK * adet, Time.time + 60f * sureK);
            Sesler.Cal(Sesler.Cinlama(), 0.6f, 1.2f);
            Yaz(maske.KafaMerkez + Vector3.up * 0.12f, ad, avatar, 0);
            oyun.MusteriOlay("cila");
        }

        // ----- Bitişler + cila kıvılcımı ------------------------------------

        void Update()
        {
            // oyun is checked because Update can run before Kur.
            Makine m = oyun ? oyun.AnaMakine : null;
            if (m && m.Olcek != 1f && Time.time >= olcekBitis)
            {
                m.Olcek = 1f;
                Sesler.Cal(Sesler.Vin(), 0.4f, 1f);
            }

            // YardimciGit clears yardimci on its first step, so the exit starts only once.
            if (yardimci && Time.time >= yardimciBitis)
                StartCoroutine(YardimciGit(yardimci));

            // Every 0.06 s a single spark appears 0.115 from the head centre. Forcing y to at
            // least 0.3 keeps every spark on the upper side, pointing upward.
            if (CilaAcik && (isiltiSayac -= Time.deltaTime) <= 0f)
            {
                isiltiSayac = 0.06f;
                Vector3 d = Random.onUnitSphere;
                d.y = Mathf.Abs(d.y) + 0.3f;                // hep YUKARI kıvılcım
                Sac(isilti, maske.KafaMerkez + d.normalized * 0.115f, d.normalized * 0.03f, 0.02f, 1, 0.8f);
            }
        }

        /// <summary>Yardımcı makine devre dışı kalır, sağa kayıp küçülerek kaybolur.</summary>
        IEnumerator YardimciGit(Makine m)
        {
            // Cleared first, so Update stops retriggering and the next Yardimci call builds a
            // fresh helper.
            yardimci = null;
            yardimciEtiket?.Birak(0);
            m.enabled = false;
            Transform tr = m.transform;
            float t = 0f;
            Vector3 p0 = tr.position;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.6f;
                // Slides 0.4 to the camera's right with a quadratic ease while shrinking to zero
                // over 0.6 s.
                tr.position = p0 + kam.transform.right * (0.4f * t * t);
                tr.localScale = Vector3.one * (1f - t);
                yield return null;
            }
            Object.Destroy(m.gameObject);
        }
    }
}
