/*
 * Holds the round state of the haircut game. After scene load, `Baslat` creates one `Oyun` object
 * if a "Sac" object exists. `Kur` wires up the mask, the machine, the gift handler, the UI,
 * `Olcum` and an optional `OtoTest` or `Reklam`. Each `Update` reads the cut ratio from
 * `SacMaske`, raises band notices, and on baldness either regrows the head from the `Yedek` pool
 * or starts a timed celebration. The celebration drives a series of camera plans and ends in
 * `Sifirla`, which regrows the full head. Other components feed hair in through `SacGeldi` and
 * listen through `Afis` and `Musteri`.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Berber {
    /// <summary>
    /// Oyun durumu: kafadaki ve yedek tel sayısı, eşik ve kel anları, parlayan kafa
    /// kutlaması ve kamera planları.
    /// </summary>
    public class Oyun : MonoBehaviour{
        /// <summary>
        /// Set in `Kur` and cleared in `OnDestroy`; `Baslat` checks it so only one instance is
        /// created.
        /// </summary>
        public static Oyun Ornek;
        /// <summary>Kutlamanın süresi (sn).</summary>
        public static float KutlamaSuresi = 10f;
        /// <summary>
        /// Full-head hair count; `KafadakiTel` maps the mask ratio onto this range.
        /// </summary>
        public const int TOPLAM_TEL = 100000;
        /// <summary>Kafa ve yedekte birlikte tutulabilecek en çok tel.</summary>
        public const int EN_COK_TEL = 10000000;
        /// <summary>
        /// Azimuth offsets relative to `arkaAz`, cycled through by `KutlamaPlani`.
        /// </summary>
        private static readonly float[] PLAN_AZ = {0f, 180f, 90f, -90f};
        /// <summary>
        /// Hair routed to the head by `SacGeldi` and held back from `bosYer` for 2 s by `Birak`, so
        /// rapid gifts cannot claim the same free space twice.
        /// </summary>
        private int bekleyenKafa;
        /// <summary>
        /// `Yedek` at the start of a backup regrow; `YenidenUzat` counts down from it.
        /// </summary>
        private int yedekBas;
        private const float KEL_ESIK = 0.01f;
        public int Yedek { get; private set; }
        public float SonGirdi { get; private set; }
        private float sonrakiPlan;
        private int planSira;

        /// <summary>Oran dilimi: 0 = %25 altı kesilmiş, 1 = %25, 2 = %50, 3 = %75.
        /// Yalnız dilim yükselince bildirilir.</summary>
        private int esikDurum;
        /// <summary>
        /// -1 means no regrow is running; otherwise it holds the progress from 0 to 1, which
        /// `YenidenUzat` advances over 2 s.
        /// </summary>
        private float yenidenUzatma = -1f;
        private float uzatmaHedef = 1f;
        /// <summary>
        /// Set when the head goes bald. It blocks band notices and a repeat of the bald handling
        /// until a regrow finishes.
        /// </summary>
        private bool parladi;
        public int KafadakiTel {
            get {
                if (!Maske || !Maske.Hazir) return TOPLAM_TEL;
                if (Kutlamada && Kel) return 0;
                // Rescales the ratio so that the bald threshold maps to 0. Example: Oran 0.5 gives
                // (0.49 / 0.99) × 100000 ≈ 49495, and any Oran below 0.01 gives 0.
                return Mathf.RoundToInt(Mathf.Clamp01((Maske.Oran - KEL_ESIK) / (1f - KEL_ESIK))
                           * TOPLAM_TEL);
            }
        }
        /// <summary>
        /// The cap holds even when the backup alone would exceed `EN_COK_TEL`.
        /// </summary>
        public int Kalan => Mathf.Min(EN_COK_TEL, KafadakiTel + Yedek);
        public float Parlama { get; private set; }
        public int ParlayanKafa { get; private set; }
        public float KesilenOran => Maske && Maske.Hazir ? 1f - Maske.Oran : 0f;
        public bool Kel => Maske && Maske.Hazir && Maske.Oran < KEL_ESIK;
        /// <summary>
        /// `kutlamaBitis` is positive only between `ParlayanKafaAni` and the end of the
        /// celebration, or an earlier `Sifirla`.
        /// </summary>
        public bool Kutlamada => kutlamaBitis > 0;
        public event Action<string, string, bool> Afis;
        public event Action<string> Musteri;
        public void MusteriOlay(string tur) => Musteri?.Invoke(tur);
        public Transform EsyaKaliplari { get; private set; }
        public SacMaske Maske { get; private set; }
        public Camera Kamera { get; private set; }
        public Material ParlamaMalz { get; private set; }
        public Makine AnaMakine { get; private set; }
        /// <summary>
        /// Returns -1 when no celebration is running. Example: with a 10 s celebration and 4 s
        /// left, it returns 0.4.
        /// </summary>
        public float KutlamaKalanOran { get { return kutlamaBitis <= 0f ? -1f : Mathf.Clamp01((kutlamaBitis - Time.time) / Mathf.Max(0.1f, kutlamaBitis - kutlamaBas)); } }
        public void Plan(float sure) => Plan(sure, 0f, 55f);
        /// <summary>
        /// Setting `planKes` makes the next `KameraPlani` snap the camera to the plan instead of
        /// easing there.
        /// </summary>
        public void Plan(float sure, float azOfset, float elDerece) {
            planBitis = Time.time + sure;
            planda = true;
            planEl = elDerece;
            planKes = true;
            planAz = arkaAz + azOfset;
        }
        /// <summary>Planlanan kamera çekimi sürüyor mu.</summary>
        public bool PlandaMi => planda;
        public Vector3 ArkaYon => new Vector3(
            Mathf.Sin(arkaAz * Mathf.Deg2Rad), 0f, Mathf.Cos(arkaAz * Mathf.Deg2Rad));
        /// <summary>
        /// Resets the idle timer that `KameraPlani` compares against 12 s.
        /// </summary>
        public void Girdi() => SonGirdi = Time.time;

        private const float UZAKLIK = 0.95f;
        private const float FOV = 34f;
        private float az;
        private float el = 14f;
        private float uzak = UZAKLIK;
        private float azHiz, elHiz, uzakHiz;
        private float planBitis;
        private float planEl = 55f;
        private float planAz;
        private bool planda;
        private bool planKes;
        private float bostaAz;
        private float arkaAz;
        /// <summary>
        /// -1 means no backup regrow is running; `YedektenDus` and `YenidenUzat` both check this.
        /// </summary>
        private int yedekCekilen = -1;
        private float kutlamaBas = -1f;
        private float kutlamaBitis = -1f;

        /// <summary>
        /// Does nothing if an instance already exists or the scene has no "Sac" object.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Baslat() {
            if (Ornek || !GameObject.Find("Sac")) return;
            Application.runInBackground = true;
            new GameObject("Oyun").AddComponent<Oyun>().Kur();
        }
        private void Kur() {
            Ornek = this;
            QualitySettings.vSyncCount = 1;
            Kamera = Camera.main;
            if (!Kamera) Kamera = GameObject.Find("Oyun_Kamerasi").GetComponent<Camera>();
            var s = GameObject.Find("Sac");
            var d = GameObject.Find("Sac_Deri");
            EsyaKaliplari = GameObject.Find("Esya_Kaliplari")?.transform;
            // On this early return `Maske` stays null, so `Update` returns at once every frame.
            if (!d) { Debug.LogError("KK: Sac_Deri yok (Kurulum çalıştırılmalı)"); return; }
            ParlamaMalz = d.GetComponent<MeshRenderer>().sharedMaterial;
            // The skin material is copied so that setting "_Parlama" changes only this instance
            // and not the shared asset.
            ParlamaMalz = new Material(ParlamaMalz);
            d.GetComponent<MeshRenderer>().sharedMaterial = ParlamaMalz;
            var saclarMalz = new Material(s.GetComponent<MeshRenderer>().sharedMaterial);
            s.GetComponent<MeshRenderer>().sharedMaterial = saclarMalz;
            Maske = gameObject.AddComponent<SacMaske>();
            Maske.Kur(d.GetComponent<MeshFilter>(), saclarMalz, ParlamaMalz, Kamera);
            var makineObj = GameObject.Find("Makine");
            AnaMakine = makineObj.AddComponent<Makine>();
            AnaMakine.Kur(Kamera, Resources.Load<Material>("Kirpinti"));
            gameObject.AddComponent<HediyeEylem>().Kur(this);
            gameObject.AddComponent<Arayuz>().Kur(this);
            gameObject.AddComponent<Olcum>();
            // `KameraIlk` reads `Maske.KafaMerkez`, so it must run after the mask is created.
            KameraIlk();
            // The test runner takes precedence; `Reklam` is added only when testing was not
            // requested.
            if (OtoTest.Istendi) gameObject.AddComponent<OtoTest>();
            else if (Reklam.Istendi) gameObject.AddComponent<Reklam>();
            SonGirdi = Time.time;
        }
        private void Update() {
            // Nothing runs until the mask is ready, so no band or bald logic acts on default
            // values.
            if (!Maske || !Maske.Hazir) return;
            if (AnaMakine && AnaMakine.Kesiyor) SonGirdi = Time.time;
            KameraPlani();
            float orn = KesilenOran;
            // Maps the cut share to a band; for example, 0.6 gives band 2.
            int od = orn >= 0.75f ? 3 : orn >= 0.5f ? 2 : orn >= 0.25f ? 1 : 0;
            // A rise notifies once per new band and is suppressed while `parladi` is set.
            if (od > esikDurum && !parladi) {
                esikDurum = od;
                Sesler.Cal(Sesler.Vin(), 0.5f, 1.3f);
                Musteri?.Invoke("esik" + od);
            } else if (od < esikDurum && orn < esikDurum * 0.25f - 0.05f) { esikDurum = od; }
            // Bald handling and the glow easing are paused while a regrow runs, because
            // `YenidenUzat` owns `Parlama` then.
            if (yenidenUzatma < 0f) {
                if (Kel && !parladi) {
                    // At least 10000 backup hairs trigger a regrow; a smaller backup is discarded
                    // and the celebration starts instead.
                    if (Yedek >= 10000) YedektenUzat(); else { Yedek = 0; ParlayanKafaAni(); }
                }
                // The glow reaches 1 within 1.5 s during the celebration and fades over 2.5 s
                // otherwise.
                if (Kutlamada) Parlama = Mathf.MoveTowards(Parlama, 1f, Time.deltaTime / 1.5f);
                else Parlama = Mathf.MoveTowards(Parlama, 0f, Time.deltaTime / 2.5f);
            }

            ParlamaMalz.SetFloat("_Parlama", Parlama);

            if (Kutlamada) {
                // A new plan starts only with more than 2.5 s left, so the final plan runs on to
                // the end.
                if (Time.time >= kutlamaBitis) { kutlamaBitis = -1f; Sifirla(); }
                else if (Time.time >= sonrakiPlan && kutlamaBitis - Time.time > 2.5f) KutlamaPlani();
            }
            YenidenUzat();
        }
        private void ParlayanKafaAni() {
            parladi = true;
            ParlayanKafa++;
            Afis?.Invoke("PARLAYAN KAFA", "ayna gibi oldu", true);
            Sesler.Cal(Sesler.Cinlama(), 0.9f, 1f);
            Musteri?.Invoke("parladi");
            Maske.Kes(Maske.KafaMerkez, 10f, 0f, 0f);
            kutlamaBas = Time.time;
            // The length is read from `KutlamaSuresi` here, so changing it affects only later
            // celebrations.
            kutlamaBitis = Time.time + KutlamaSuresi;
            planSira = 0;
            KutlamaPlani();
        }
        private void KutlamaPlani() {
            // Each plan lasts at most 4.5 s. Offsets cycle 0, 180, 90, -90 and elevation
            // alternates 55°/22°; for example, `planSira` 1 gives 180° at 22°.
            float sure = Mathf.Min(4.5f, kutlamaBitis - Time.time);
            Plan(sure, PLAN_AZ[planSira % PLAN_AZ.Length], planSira % 2 == 0 ? 55f : 22f);
            planSira++;
            sonrakiPlan = Time.time + sure;
        }
        /// <summary>
        /// Starts a regrow to the full head with no backup drain, because `yedekCekilen` is -1.
        /// </summary>
        public void Sifirla() {
            yenidenUzatma = 0f;
            uzatmaHedef = 1f;
            yedekCekilen = -1;
            kutlamaBitis = -1f;
            planda = false;
        }
        /// <summary>
        /// Fills free head space first and sends the rest to the backup. This method only reserves
        /// the head share and does not change the mask. Example: 90000 on the head, 5000 pending
        /// and 20000 arriving gives 5000 to the head and 15000 to the backup, capped at
        /// `EN_COK_TEL` minus the head count.
        /// </summary>
        public void SacGeldi(int tel) {
            if (tel <= 0) return;
            int bosYer = Mathf.Max(0, TOPLAM_TEL - KafadakiTel - bekleyenKafa);
            int kafaya = Mathf.Min(tel, bosYer);
            Yedek = Mathf.Clamp(Yedek + tel - kafaya, 0, EN_COK_TEL - KafadakiTel);
            if (kafaya > 0) {
                bekleyenKafa += kafaya;
                StartCoroutine(Birak(kafaya));
            }
        }
        public void YedektenDus(int tel) {
            if (tel <= 0) return;
            Yedek = Mathf.Max(0, Yedek - tel);
            // During a backup regrow, `yedekBas` is lowered too, so the countdown in `YenidenUzat`
            // does not bring removed hairs back.
            if (yedekCekilen >= 0) yedekBas = Mathf.Max(0, yedekBas - tel);
        }
        public void WinEkle(int n, string ad = null) {
            if (n <= 0) return;
            ParlayanKafa += n;
            Afis?.Invoke("+" + n + " PARLAYAN KAFA", string.IsNullOrEmpty(ad) ? "kafa sayısı uçtu" : "@" + ad, true);
        }
        public void WinSil(string ad = null) {
            ParlayanKafa = 0;
            Afis?.Invoke("PARLAYAN KAFA 0", string.IsNullOrEmpty(ad) ? "hepsi silindi" : "@" + ad + " hepsini sildi", false);
        }
        private IEnumerator Birak(int n) {
            yield return new WaitForSeconds(2f);
            // Clamped at 0, so a reservation released after `bekleyenKafa` has already dropped
            // cannot go negative.
            bekleyenKafa = Mathf.Max(0, bekleyenKafa - n);
        }
        private void YedektenUzat() {
            // Draws at most one full head from the backup. Example: `Yedek` 30000 gives a target
            // of 0.01 + 0.3 × 0.99 = 0.307.
            yedekCekilen = Mathf.Min(TOPLAM_TEL, Yedek);
            yedekBas = Yedek;
            uzatmaHedef = KEL_ESIK + yedekCekilen / (float)TOPLAM_TEL * (1f - KEL_ESIK);
            yenidenUzatma = 0f;
            Afis?.Invoke("YEDEK SAÇ", "kafa yeniden gürleşti", false);
            Sesler.Cal(Sesler.Vin(), 0.5f, 0.8f);
            Musteri?.Invoke("sifirla");
        }
        private void YenidenUzat() {
            if (yenidenUzatma < 0f) return;
            yenidenUzatma += Time.deltaTime / 2f;
            // Regrow progress is eased with `SmoothStep` over 2 s. `Yedek` drains in step,
            // reaching `yedekBas` minus `yedekCekilen` at the end.
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(yenidenUzatma));
            Maske.Uzat(Maske.KafaMerkez, 10f, k * uzatmaHedef, 0f);
            if (yedekCekilen >= 0) Yedek = Mathf.Max(0, yedekBas - Mathf.RoundToInt(yedekCekilen * k));
            Parlama = Mathf.MoveTowards(Parlama, 0f, Time.deltaTime * 1.5f);
            if (yenidenUzatma >= 1f) {
                yenidenUzatma = -1f;
                parladi = false;
                Parlama = 0f;
                yedekCekilen = -1;
                float kesilen = 1f - uzatmaHedef;
                // The band is recomputed from the regrown level, so a target of 0.307, which is
                // 0.693 cut, sets band 2 and prevents immediate notices for bands already passed.
                esikDurum = kesilen >= 0.75f ? 3 : kesilen >= 0.5f ? 2 : kesilen >= 0.25f ? 1 : 0;
                uzatmaHedef = 1f;
            }
        }
        private void KameraIlk() {
            Vector3 merkez = Maske.KafaMerkez;
            Vector3 fark = Kamera.transform.position - merkez;
            // `az` is the head-to-camera azimuth plus 180°, and it is also kept in `arkaAz` as the
            // base for plan offsets.
            az = Mathf.Atan2(fark.x, fark.z) * Mathf.Rad2Deg + 180f;
            arkaAz = az;
            Kamera.fieldOfView = FOV;
        }
        /// <summary>
        /// Chooses among three modes: an active plan, following the machine's point, or holding the
        /// current azimuth at the default elevation and distance.
        /// </summary>
        private void KameraPlani() {
            if (planda && Time.time >= planBitis) planda = false;
            Vector3 hedef = Maske.KafaMerkez + Vector3.up * 0.025f;
            float hedefAz = az;
            float hedefEl = 14f;
            float hedefUzak = UZAKLIK;
            float yumusak = 0.6f;
            Makine mk = AnaMakine;
            if (planda) {
                hedefAz = planAz;
                hedefEl = planEl;
                hedefUzak = planEl > 40f ? 0.72f : 0.8f;
                if (planKes) {
                    planKes = false;
                    az = hedefAz;
                    el = hedefEl;
                    uzak = hedefUzak;
                    azHiz = elHiz = uzakHiz = 0f;
                }
                // The azimuth drifts 2°/s from `planBitis` - 4.5, which equals the plan's start
                // only for full 4.5 s plans.
                hedefAz += (Time.time - (planBitis - 4.5f)) * 2f;
            } else if (mk && mk.NoktaVar) {
                Vector3 yon = mk.Nokta - Maske.KafaMerkez;
                float noktaAz = Mathf.Atan2(yon.x, yon.z) * Mathf.Rad2Deg;
                float noktaEl = Mathf.Asin(Mathf.Clamp(yon.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;
                // The point's azimuth is used only when its horizontal part exceeds 25% of the
                // offset, since near the top of the head the azimuth is unstable.
                hedefAz = new Vector2(yon.x, yon.z).magnitude / Mathf.Max(0.0001f, yon.magnitude) > 0.25f
                    ? noktaAz : az;
                // Example: a point at 60° elevation gives 36°; results are kept between 8° and
                // 50°.
                hedefEl = Mathf.Clamp(noktaEl * 0.5f + 6f, 8f, 50f);
                // After 12 s without input, the target stays 5° ahead of the current azimuth,
                // which makes a slow continuous turn.
                if (Time.time - SonGirdi > 12f) {
                    bostaAz += Time.deltaTime * 5f;
                    hedefAz = az + 5f;
                }
            }
            az = Mathf.SmoothDampAngle(az, hedefAz, ref azHiz, yumusak);
            el = Mathf.SmoothDampAngle(el, hedefEl, ref elHiz, yumusak);
            uzak = Mathf.SmoothDamp(uzak, hedefUzak, ref uzakHiz, 0.6f);
            float azR = az * Mathf.Deg2Rad;
            float elR = el * Mathf.Deg2Rad;
            Vector3 bakis = new Vector3(Mathf.Sin(azR) * Mathf.Cos(elR), Mathf.Sin(elR),
                Mathf.Cos(azR) * Mathf.Cos(elR));
            // The camera sits on the orbit at distance `uzak` and looks back at the point just
            // above the head centre.
            Kamera.transform.position = hedef + bakis * uzak;
            Kamera.transform.rotation = Quaternion.LookRotation(-bakis, Vector3.up);
        }
        private void OnDestroy() {
            // Clears the static reference only if it still points to this instance.
            if (Ornek == this) Ornek = null;
        }
    }
}
