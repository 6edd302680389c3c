// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): Mesh, MeshFilter, Renderer,
// MeshCollider, Physics.Raycast (ağ çarpıştırıcılarına karşı gerçek ışın testi), Camera.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Bounds
    {
        public Vector3 center;
    }

    public class Mesh : Object
    {
        Vector3[] koseler = new Vector3[0];
        int[] ucgenler = new int[0];
        internal int surum;
        public Vector3[] vertices { get => (Vector3[])koseler.Clone(); set { koseler = (Vector3[])value.Clone(); surum++; } }
        public int[] triangles { get => (int[])ucgenler.Clone(); set { ucgenler = (int[])value.Clone(); surum++; } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        /// <summary>
        /// Unity's getters and setters copy these arrays, but here normals, uv and colors share the
        /// caller's array.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        internal Vector3[] Koseler => koseler;
        internal int[] Ucgenler => ucgenler;
        public Bounds bounds
        {
            get
            {
                if (koseler.Length == 0) return default;
                Vector3 a = koseler[0], b = koseler[0];
                foreach (var k in koseler)
                {
                    a = new Vector3(Math.Min(a.x, k.x), Math.Min(a.y, k.y), Math.Min(a.z, k.z));
                    b = new Vector3(Math.Max(b.x, k.x), Math.Max(b.y, k.y), Math.Max(b.z, k.z));
                }
                return new Bounds { center = (a + b) * 0.5f };
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        Vector3[] dunya;
        Matrix4x4 sonMatris;
        int sonSurum = -1;
        Mesh sonAg;

        /// <summary>Ön yüzü ışına bakan en yakın üçgen (arka yüzler vurulmaz, Unity'deki gibi).</summary>
        internal bool Vur(Vector3 o, Vector3 d, ref float en, ref RaycastHit h)
        {
            var ag = sharedMesh;
            var m = transform.localToWorldMatrix;
            // World vertices are kept while the pose and the mesh stay the same.
            if (dunya == null || sonAg != ag || sonSurum != ag.surum || !m.Equals(sonMatris))
            {
                dunya = ag.Koseler.Select(m.MultiplyPoint3x4).ToArray();
                sonMatris = m; sonAg = ag; sonSurum = ag.surum;
            }
            var u3 = ag.Ucgenler;
            var uv = ag.uv;
            bool vurdu = false;
            for (int i = 0; i + 2 < u3.Length; i += 3)
            {
                Vector3 a = dunya[u3[i]], e1 = dunya[u3[i + 1]] - a, e2 = dunya[u3[i + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(d, n) >= 0f) continue;
                Vector3 p = Vector3.Cross(d, e2);
                float ters = 1f / Vector3.Dot(e1, p);
                Vector3 s = o - a;
                float bu = Vector3.Dot(s, p) * ters;
                if (bu < 0f || bu > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float bv = Vector3.Dot(d, q) * ters;
                if (bv < 0f || bu + bv > 1f) continue;
                float t = Vector3.Dot(e2, q) * ters;
                if (t < 0f || t > en) continue;
                en = t;
                vurdu = true;
                h = new RaycastHit
                {
                    point = o + d * t, normal = n.normalized, collider = this,
                    textureCoord = uv.Length > 0 ? uv[u3[i]] * (1f - bu - bv) + uv[u3[i + 1]] * bu + uv[u3[i + 2]] * bv : Vector2.zero
                };
            }
            return vurdu;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 kaynak, Vector3 yon, out RaycastHit h, float uzaklik, int katmanlar, QueryTriggerInteraction q)
        {
            h = default;
            yon = yon.normalized;
            if (yon == Vector3.zero) return false;
            bool vurdu = false;
            // Only MeshColliders are tested and q is ignored, while Unity also hits its other
            // collider types and honours the trigger setting.
            foreach (var g in Motor.Nesneler)
                if (g.activeInHierarchy && (katmanlar & (1 << g.layer)) != 0)
                    foreach (var mc in g.bilesenler.OfType<MeshCollider>())
                        if (mc.enabled && mc.sharedMesh != null) vurdu |= mc.Vur(kaynak, yon, ref uzaklik, ref h);
            return vurdu;
        }
        public static bool Raycast(Vector3 kaynak, Vector3 yon, out RaycastHit h, float uzaklik, int katmanlar) =>
            Raycast(kaynak, yon, out h, uzaklik, katmanlar, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray r, out RaycastHit h, float uzaklik, int katmanlar, QueryTriggerInteraction q) =>
            Raycast(r.origin, r.direction, out h, uzaklik, katmanlar, q);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// This is derived from the screen on every read and cannot be set, unlike Unity, where
        /// aspect is settable.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>MainCamera etiketli ilk etkin kamera.</summary>
        public static Camera main => Motor.Nesneler.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>Piksel: x sağa, y yukarı (alttan); z kameranın önüne uzaklık.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 y = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(y.z) < 1e-6f ? 1e-6f : y.z;
            return new Vector3((y.x / (z * t * aspect) + 1f) * 0.5f * Screen.width, (y.y / (z * t) + 1f) * 0.5f * Screen.height, y.z);
        }
    }
}
