/*
 * Keeps a 1024×1024 single-channel texture laid over the skin mesh's UVs, where 1 means full hair
 * and 0 means cut. Kes and Uzat draw the mesh with the brush shader into this texture and then
 * rebuild its mips. Every frame Update asks the GPU for mip 3 (128×128), and Okundu copies it into
 * okunan, which Oku and NoktaSec sample through 6000 fixed points spread over the skin. The first
 * two readbacks calibrate the V direction with a small test cut. Later readbacks set Oran and
 * Hazir. Kur must run first, since it builds the texture, the brush and the sample points.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Berber
{
    // Saç maskesi: deri ağının UV'sine serilen bir doku. Fırça saçı keser ya da uzatır;
    // GPU'dan geri okunan küçük kopyayla saçlı alanın oranı ölçülür.
    public class SacMaske : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur; OnDestroy clears it only if it still points to this instance.
        /// </summary>
        public static SacMaske Ornek;
        public const int BOYUT = 1024;

        public RenderTexture Doku { get; private set; }
        public bool Hazir { get; private set; }
        /// <summary>
        /// Oran stays at 1 until the first measurement after calibration.
        /// </summary>
        public float Oran { get; private set; } = 1f;
        /// <summary>
        /// tamToplam of -1 marks that no readback has arrived yet. cevir is the ±1 sign sent to the
        /// brush as _Cevir.
        /// </summary>
        float tamToplam = -1f, cevir = 1f;

        // Girdi: deri ağı, kamera, fırça materyali
        readonly List<Nokta> noktalar = new List<Nokta>();
        Mesh deri;
        Transform deriT;
        Camera kamera;
        Material firca;
        CommandBuffer cb;

        // Ölçüm: Async ile okunuyor
        float[] okunan;
        /// <summary>
        /// okunuyor keeps at most one readback in flight. kapaniyor stops new requests and makes
        /// late callbacks return at once.
        /// </summary>
        bool okunuyor, kapaniyor;

        // Deri üzerinde rasgele noktalar: konum, normal, uv, çizgi ağırlığı, görünürlük
        struct Nokta { public Vector3 p, n; public Vector2 uv; public float cizgi; public bool gorunur; }

        public float DeriAlani { get; private set; }
        public Vector3 KafaMerkez { get; private set; }

        // Yakına ve kameraya dönük, saçlı ya da kel bir yüzey noktası seç
        public bool SacliNokta(Vector3 yakin, float yaricap, out Vector3 p, out Vector3 n) => NoktaSec(yakin, yaricap, true, out p, out n);
        public bool KelNokta(Vector3 yakin, float yaricap, out Vector3 p, out Vector3 n) => NoktaSec(yakin, yaricap, false, out p, out n);

        bool NoktaSec(Vector3 yakin, float yaricap, bool sacli, out Vector3 p, out Vector3 n)
        {
            p = n = Vector3.zero;
            // Fails before the first readback, and when there are no sample points.
            if (okunan == null || noktalar.Count == 0) return false;
            float en = float.MinValue;
            int bul = -1;
            // Seeded with the frame count, so repeated calls in the same frame pick the same
            // point.
            var rastgele = new System.Random(Time.frameCount);
            for (int deneme = 0; deneme < 160; deneme++)
            {
                int i = rastgele.Next(noktalar.Count);
                var nk = noktalar[i];
                // Skips points whose cizgi is below 0.6 and points below the AltSinir cut-off.
                if (nk.cizgi < 0.6f || !nk.gorunur) continue;
                Vector3 w = deriT.TransformPoint(nk.p);
                if (kamera)
                {
                    var inme = deriT.TransformDirection(nk.n);
                    // Requires the normal to face the camera within about 75.5°, since
                    // acos(0.25)≈75.5°.
                    if (Vector3.Dot(inme, (kamera.transform.position - w).normalized) < 0.25f) continue;   // yüzü çevrilmiş nokta
                }
                // yarıçap içindeki diğer ağ noktalarıyla ortala
                float ort = 0f;
                // Up to 24 random neighbours are tried, and the search stops once 6 fall inside
                // the radius.
                int say = 0;
                for (int o = 0; o < 24 && say < 6; o++)
                {
                    var yk = noktalar[rastgele.Next(noktalar.Count)];
                    if ((deriT.TransformPoint(yk.p) - w).sqrMagnitude > yaricap * yaricap) continue;
                    ort += Oku(yk.uv);
                    say++;
                }
                // The point's own value counts as one more sample: three neighbours of 1, 1 and 0
                // plus its own 0 give 0.5.
                float alan = (ort + Oku(nk.uv)) / (say + 1);
                // Hair score counts double and distance four times over, so being 0.1 units
                // farther costs as much as 0.2 less hair value.
                float puan = (sacli ? alan : 1f - alan) * 2f - Vector3.Distance(w, yakin) * 4f;
                if (puan > en) { en = puan; bul = i; }
            }
            // bul stays -1 when every one of the 160 tries was rejected.
            if (bul < 0) return false;
            p = deriT.TransformPoint(noktalar[bul].p);
            n = deriT.TransformDirection(noktalar[bul].n).normalized;
            return true;
        }

        public void Kur(MeshFilter deriMf, Material sacMalzeme, Material parlama, Camera kam)
        {
            Ornek = this;
            kamera = kam;
            deri = deriMf.sharedMesh;
            deriT = deriMf.transform;

            // R8 gives one linear channel. Mips are rebuilt by hand in Ciz, because the readback
            // uses mip 3.
            Doku = new RenderTexture(BOYUT, BOYUT, 0, RenderTextureFormat.R8, RenderTextureReadWrite.Linear) { useMipMap = true, autoGenerateMips = false };
            Doku.wrapMode = TextureWrapMode.Clamp;
            Doku.filterMode = FilterMode.Trilinear;
            Doku.name = "Sac_Maske";
            Doku.Create();

            firca = new Material(Shader.Find("Hidden/Berber/SacFirca"));
            cb = new CommandBuffer { name = "Sac_Firca" };

            sacMalzeme.SetTexture("_Maske", Doku);
            if (parlama) parlama.SetTexture("_Maske", Doku);

            NoktalariHazirla();
            Gorunurluk(kam);

            // başlangıç: tam saçlı
            var onceki = RenderTexture.active;
            RenderTexture.active = Doku;
            // The texture is cleared to 0, and the radius-10 Uzat with softness 0 then raises it
            // to full hair.
            GL.Clear(false, true, Color.black);
            RenderTexture.active = onceki;
            Uzat(deriT.position, 10f, 1f, 0f);
        }

        /// <summary>
        /// Waiting on pending readbacks means no callback arrives after shutdown begins.
        /// </summary>
        void OnApplicationQuit() { kapaniyor = true; AsyncGPUReadback.WaitAllRequests(); }
        void OnDestroy()
        {
            kapaniyor = true;
            AsyncGPUReadback.WaitAllRequests();
            if (Doku) { Doku.Release(); Destroy(Doku); Doku = null; }
            cb?.Release(); cb = null;
            if (firca) { Destroy(firca); firca = null; }
            if (Ornek == this) Ornek = null;
        }

        // Deri üzerinde alanla ağırlıklı rasgele ölçü noktaları
        void NoktalariHazirla()
        {
            var kose = deri.vertices;
            var normal = deri.normals;
            var uv = deri.uv;
            var renk = deri.colors;
            var ucgenler = deri.triangles;

            // Üçgen alanıyla ağırlıklı örneklem
            var alanlar = new float[ucgenler.Length / 3];
            // alanlar holds running totals, so its last entry is the total world-space area:
            // triangle areas 2, 1 and 3 give 2, 3 and 6.
            float toplam = 0f;
            for (int i = 0; i < alanlar.Length; i++)
            {
                var a = deriT.TransformPoint(kose[ucgenler[i * 3]]);
                var b = deriT.TransformPoint(kose[ucgenler[i * 3 + 1]]);
                var c = deriT.TransformPoint(kose[ucgenler[i * 3 + 2]]);
                toplam += Vector3.Cross(b - a, c - a).magnitude * 0.5f;
                alanlar[i] = toplam;
            }
            DeriAlani = toplam;
            KafaMerkez = deriT.TransformPoint(deri.bounds.center) - Vector3.up * 0.035f;

            // The fixed seed 7 gives the same 6000 points on every run for the same mesh.
            var rastgele = new System.Random(7);
            for (int n = 0; n < 6000; n++)
            {
                float pick = (float)rastgele.NextDouble() * toplam;
                int lo = 0, hi = alanlar.Length - 1;
                // Binary search for the first running total ≥ pick: with 2, 3, 6 and pick 2.5 it
                // picks triangle 1, so larger triangles are picked more often.
                while (lo < hi) { int mid = (lo + hi) / 2; if (alanlar[mid] < pick) lo = mid + 1; else hi = mid; }
                float a = (float)rastgele.NextDouble(), b = (float)rastgele.NextDouble();
                // Folding a+b>1 back into the triangle keeps the barycentric sample uniform.
                if (a + b > 1f) { a = 1f - a; b = 1f - b; }
                int u = ucgenler[lo * 3], v = ucgenler[lo * 3 + 1], w = ucgenler[lo * 3 + 2];
                float c = 1 - a - b;
                // p and n stay in mesh space. cizgi is the vertex colour's red channel, or 1 when
                // the mesh has no colours.
                noktalar.Add(new Nokta
                {
                    p = kose[u] * c + kose[v] * a + kose[w] * b,
                    n = (normal[u] * c + normal[v] * a + normal[w] * b).normalized,
                    uv = uv[u] * c + uv[v] * a + uv[w] * b,
                    cizgi = renk.Length > 0 ? renk[u].r * c + renk[v].r * a + renk[w].r * b : 1f
                });
            }
        }

        // Yön filtresi: kafa merkezine göre bu yükseklikten aşağısı (boyun/omuz) sayılmaz
        public float AltSinir { get; private set; } = -0.3f;

        void Gorunurluk(Camera kam)
        {
            var gorunurYonler = new List<float>();
            int[] histogram = new int[10];
            foreach (var nk in noktalar)
            {
                // t is the vertical part of the unit direction from KafaMerkez, from -1 straight
                // below to 1 straight above.
                float t = (deriT.TransformPoint(nk.p) - KafaMerkez).normalized.y;
                if (nk.cizgi > 0.3f)
                {
                    gorunurYonler.Add(t);
                    // Bin (t+1)*5: t=0.3 falls in bin 6. The histogram is only logged.
                    histogram[Mathf.Clamp((int)((t + 1f) * 5f), 0, 9)]++;
                }
            }
            // Index Count/400 takes the lowest 0.25%: 4000 qualifying points give index 10. The
            // Min guard below covers small counts.
            gorunurYonler.Sort();
            // alt sınır: çizgili noktaların en alttaki %0.25'i
            AltSinir = gorunurYonler.Count > 0 ? gorunurYonler[Mathf.Min(gorunurYonler.Count - 1, gorunurYonler.Count / 400)] : -0.3f;
            int gorunurSayi = 0;
            for (int i = 0; i < noktalar.Count; i++)
            {
                var nk = noktalar[i];
                // Any point at or above AltSinir-0.02 is visible, whatever its cizgi.
                nk.gorunur = (deriT.TransformPoint(nk.p) - KafaMerkez).normalized.y >= AltSinir - 0.02f;
                if (nk.gorunur) gorunurSayi++;
                noktalar[i] = nk;
            }
            Debug.Log($"KK saç maskesi: {gorunurSayi}/{noktalar.Count} nokta sayılıyor · saç alt sınırı y {AltSinir:0.00} · dağılım {String.Join(",", histogram)}");
        }

        // Fırçayı dokuya çiz: önce komşu piksellere kaydırılmış kopyalar, en son kaydırmasız asıl çizim
        void Ciz(int gecis, Vector3 merkez, float yaricap, float hedef, float yumusak)
        {
            cb.Clear();
            cb.SetRenderTarget(Doku, 0);
            // Each offset copy is shifted by k*1.5/512, so (1,1) sends (≈0.0029, ≈0.0029) as
            // _Kaydir.
            float piksel = 1f / 512f;
            firca.SetMatrix("_Nesne", deriT.localToWorldMatrix);
            firca.SetVector("_Merkez", new Vector4(merkez.x, merkez.y, merkez.z, yaricap));
            firca.SetFloat("_Hedef", hedef);
            firca.SetFloat("_Yumusak", yumusak);
            firca.SetFloat("_Cevir", cevir);
            var mpb = new MaterialPropertyBlock();
            foreach (var k in KAYDIR)
            {
                // The zero entry is skipped here and drawn last with its own block, so the
                // unshifted stroke is drawn on top.
                if (k == Vector2.zero) continue;
                mpb.SetVector("_Kaydir", k * piksel * 1.5f);
                cb.DrawMesh(deri, Matrix4x4.identity, firca, 0, gecis, mpb);
            }
            var sifir = new MaterialPropertyBlock();
            sifir.SetVector("_Kaydir", Vector2.zero);
            cb.DrawMesh(deri, Matrix4x4.identity, firca, 0, gecis, sifir);
            // Mips are regenerated so that the mip-3 readback sees the new stroke.
            cb.GenerateMips(Doku);
            Graphics.ExecuteCommandBuffer(cb);
        }

        /// <summary>
        /// Pass 0 pulls toward hedef 0 (cut), and pass 1 in Uzat toward hedef 1 (grow).
        /// </summary>
        public void Kes(Vector3 merkez, float yaricap, float hedef = 0f, float yumusak = 0.35f) => Ciz(0, merkez, yaricap, hedef, yumusak);
        public void Uzat(Vector3 merkez, float yaricap, float hedef = 1f, float yumusak = 0.35f) => Ciz(1, merkez, yaricap, hedef, yumusak);

        static readonly Vector2[] KAYDIR = { Vector2.zero, new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1) };

        void Update()
        {
            // No request goes out while one is in flight, during shutdown, or after the texture is
            // gone.
            if (okunuyor || kapaniyor || !Doku) return;
            okunuyor = true;
            AsyncGPUReadback.Request(Doku, OKU_MIP, TextureFormat.R8, Okundu);
        }

        // İlk okumada UV yönü kalibre edilir; sonra görünen noktaların çizgi ağırlıklı
        // saç ORTALAMASI Oran olur
        void Okundu(AsyncGPUReadbackRequest r)
        {
            // The flag is cleared first, so the next Update can request again even when this
            // callback returns early.
            okunuyor = false;
            // !this catches a component that was destroyed before the callback ran.
            if (r.hasError || !this || kapaniyor || !Doku) return;
            var w = r.GetData<byte>();
            if (okunan == null || okunan.Length != w.Length) okunan = new float[w.Length];
            double toplam = 0;
            for (int i = 0; i < w.Length; i++) { okunan[i] = w[i] / 255f; toplam += okunan[i]; }

            // The first readback only stores the full-hair total and starts the test cut. No Oran
            // is computed until calibration is done.
            if (tamToplam < 0) { tamToplam = (float)toplam; KalibreBasla(); return; }
            if (kalibre == 1) { KalibreBitir(); return; }
            if (kalibre < 2) return;

            double pay = 0, agirlik = 0;
            foreach (var nk in noktalar)
            {
                if (!nk.gorunur) continue;
                // cizgi 0.3 gives weight 0, 0.55 gives 0.5, and 0.8 or more gives 1.
                float g = Mathf.Clamp01((nk.cizgi - 0.3f) / 0.5f);     // dış siluete komşu nokta yanlış pozitif
                pay += Oku(nk.uv) * g;
                agirlik += g;
            }
            // With no weighted point Oran becomes 0, and Hazir is still set.
            Oran = agirlik > 0 ? Mathf.Clamp01((float)(pay / agirlik)) : 0f;
            Hazir = true;
        }

        // Kalibrasyon: 0 başlamadı, 1 ölçülüyor, 2 bitti
        int kalibre;
        /// <summary>
        /// olcuNoktasi is the sample point that the calibration cut is aimed at.
        /// </summary>
        Nokta olcuNoktasi;

        void KalibreBasla()
        {
            // Ölçü noktası: çizgisi güçlü, uv.y'si kenara değmeyen noktalardan
            olcuNoktasi = noktalar[0];
            // Keeps the point with cizgi > 0.9 whose uv.y is farthest from 0.5 while staying
            // within 0.4 of it, so v and 1-v land far apart. If no point qualifies, noktalar[0]
            // stays.
            float en = -1f;
            foreach (var n in noktalar)
            {
                float y = Mathf.Abs(n.uv.y - 0.5f);
                if (n.cizgi > 0.9f && y < 0.4f && y > en) { en = y; olcuNoktasi = n; }
            }
            Kes(deriT.TransformPoint(olcuNoktasi.p), 0.03f, 0f, 0.1f);   // UV yönü kalibre: küçük bir kesik at, sonra hangi yönde göründüğüne bak
            kalibre = 1;
        }

        void KalibreBitir()
        {
            float duzAlan = 0f, tersAlan = 0f;
            int say = 0;
            Vector3 merkez = olcuNoktasi.p;
            // 2.25e-4 is 0.015², so these are points within 0.015 mesh-space units of the test
            // point.
            foreach (var nk in noktalar) if ((nk.p - merkez).sqrMagnitude <= 2.25e-4f)
            {
                duzAlan += Oku(nk.uv);
                tersAlan += Oku(new Vector2(nk.uv.x, 1 - nk.uv.y));
                say++;
            }
            if (say > 0) { duzAlan /= say; tersAlan /= say; }
            // If the flipped lookup shows less hair, the cut appeared at 1-v, so the sign sent to
            // the brush is flipped.
            if (tersAlan < duzAlan) cevir = -cevir;
            Debug.Log($"KK saç maskesi: UV yönü {(cevir > 0 ? "düz" : "ters")} (düz {duzAlan:0.00}, ters {tersAlan:0.00})");
            // Grows full hair everywhere again, erasing the test cut before real measurement
            // starts.
            Uzat(deriT.position, 10f, 1f, 0f);
            kalibre = 2;
        }

        // CPU tarafı ölçüm dokusu: OKU x OKU, OKU_MIP. mip
        public const int OKU = 128, OKU_MIP = 3;
        float Oku(Vector2 uv)
        {
            // Before any readback, every point counts as full hair.
            if (okunan == null) return 1;
            // uv (0.5, 0.25) gives x 64 and row 32, so index 32*128+64 = 4160. uv 1.0 is clamped
            // to 127.
            int x = Mathf.Clamp((int)(uv.x * OKU), 0, OKU - 1);
            int z = Mathf.Clamp((int)(uv.y * OKU), 0, OKU - 1);
            return okunan[z * OKU + x];
        }

        // Bir UV'deki saç boyu: okuma yoksa tam saçlı varsay
        public float Boy(Vector2 uv) => Oku(uv);

        // Derinin verilen oranını kaplayan dairenin yarıçapı (biraz paylı)
        public float Yaricap(float oran) => Mathf.Sqrt(Mathf.Clamp01(oran) * DeriAlani / Mathf.PI) * 1.08f;
    }
}
