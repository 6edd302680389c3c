// Başlatıcının (stand-in for the Unity player) boş yer tutucu sahnesi: sahneler yazılmaz, çizim
// yoktur; yalnız oyunun adıyla aradığı nesneler. Testler de bu sahneyi kurar.
using System.Collections.Generic;
using UnityEngine;

namespace Oynatici
{
    public static class Sahne
    {
        public static readonly string[] KALIPLAR =
            { "Sac_Yumagi", "Tonik", "Puskurtucu", "Yumurta", "Yumurta_Kirik", "Kopuk", "Kopuk_Yigin", "El", "Kova", "Yardimci_Makine" };
        public const float YARICAP = 0.1f;
        public static readonly Vector3 KAFA = new Vector3(0f, 1.2f, 0f);

        public static void Kur()
        {
            var musteri = new GameObject("Musteri");
            musteri.transform.position = KAFA;
            var deri = Cocuk("Sac_Deri", musteri.transform);
            deri.layer = 6;
            // With 48 slices and 24 rings the cap has 49 × 25 = 1225 vertices, the 49 of ring 0
            // all at the top pole, and 48 × 24 × 2 = 2304 triangles; the collider uses the same
            // mesh as the renderer.
            var ag = KureKapagi(YARICAP, 115f, 48, 24);
            deri.AddComponent<MeshFilter>().sharedMesh = ag;
            deri.AddComponent<MeshRenderer>().sharedMaterial = Malzeme("Deri");
            deri.AddComponent<MeshCollider>().sharedMesh = ag;
            Cocuk("Sac", musteri.transform).AddComponent<MeshRenderer>().sharedMaterial = Malzeme("Sac");

            Cocuk("Makine_Kesici_Plaka", new GameObject("Makine").transform);
            var kaliplar = new GameObject("Esya_Kaliplari").transform;
            foreach (var ad in KALIPLAR)
            {
                var k = Cocuk(ad, kaliplar);
                k.AddComponent<MeshRenderer>().sharedMaterial = Malzeme(ad);
                k.SetActive(false);
            }

            // The customer faces +z; the camera stands 0.95 in front of the face.
            var kamera = new GameObject("Oyun_Kamerasi") { tag = "MainCamera" };
            kamera.AddComponent<Camera>();
            kamera.transform.position = KAFA + new Vector3(0f, 0.05f, 0.95f);
            kamera.transform.rotation = Quaternion.LookRotation(KAFA - kamera.transform.position, Vector3.up);

            Motor.Kaynak("Kirpinti", Malzeme("Kirpinti"));
            Motor.Kaynak("Parcacik", Malzeme("Parcacik"));
        }

        static GameObject Cocuk(string ad, Transform ebeveyn)
        {
            var g = new GameObject(ad);
            g.transform.SetParent(ebeveyn, false);
            return g;
        }

        static Material Malzeme(string ad) => new Material(Shader.Find("Standard")) { name = ad };

        /// <summary>
        /// Kutupsal (yarıçap 0..1, açı) noktayı birim kareye eş merkezli eşler: tepe karenin ortası,
        /// kenar karenin çevresi; kutupta sıkışma olmaz ve bütün teksel örtülür.
        /// </summary>
        static Vector2 Kare(float r, float f)
        {
            const float C = Mathf.PI / 4f;
            if (f >= 7f * C) f -= 8f * C;
            float a, b;
            if (f < C) { a = r; b = f / C * r; }
            else if (f < 3f * C) { b = r; a = -(f - 2f * C) / C * r; }
            else if (f < 5f * C) { a = -r; b = -(f - 4f * C) / C * r; }
            else { b = -r; a = (f - 6f * C) / C * r; }
            return new Vector2((a + 1f) * 0.5f, (b + 1f) * 0.5f);
        }

        /// <summary>Tepeden enAci dereceye inen küre kapağı; normaller dışa, uv birim kareyi örter.</summary>
        static Mesh KureKapagi(float r, float enAci, int dilim, int halka)
        {
            var kose = new List<Vector3>();
            var normal = new List<Vector3>();
            var uv = new List<Vector2>();
            for (int i = 0; i <= halka; i++)
            {
                float th = enAci * Mathf.Deg2Rad * i / halka;
                for (int j = 0; j <= dilim; j++)
                {
                    float f = 2f * Mathf.PI * j / dilim;
                    var y = new Vector3(Mathf.Sin(th) * Mathf.Sin(f), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Cos(f));
                    kose.Add(y * r);
                    normal.Add(y);
                    uv.Add(Kare(i / (float)halka, f));
                }
            }
            var ucgen = new List<int>();
            void Ekle(int a, int b, int c)
            {
                // Unity's front face: Cross(b - a, c - a) points outward.
                if (Vector3.Dot(Vector3.Cross(kose[b] - kose[a], kose[c] - kose[a]), kose[a] + kose[b] + kose[c]) < 0f) (b, c) = (c, b);
                ucgen.AddRange(new[] { a, b, c });
            }
            for (int i = 0; i < halka; i++)
                for (int j = 0; j < dilim; j++)
                {
                    int a = i * (dilim + 1) + j, c = a + dilim + 1;
                    Ekle(a, c, a + 1);
                    Ekle(a + 1, c, c + 1);
                }
            return new Mesh { name = "Sac_Deri", vertices = kose.ToArray(), normals = normal.ToArray(), uv = uv.ToArray(), triangles = ucgen.ToArray() };
        }
    }
}
