// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): bu dosya src/SacFirca.shader'ın
// ("Hidden/Berber/SacFirca") yedek motordaki karşılığıdır; motor başka gölgelendirici çalıştırmaz.
// Deri ağının üçgenleri UV uzayında R8 dokuya taranır, her teksele fırça kuralı uygulanır:
//   konum: uv + _Kaydir, V _Cevir ile çarpılır (-1 satırları aynalar); dünya konumu _Nesne × köşe
//   ağırlık: _Merkez.xyz'ye uzaklık _Merkez.w × (1 − _Yumusak) içinde 1, _Merkez.w'de yumuşakça 0
//   geçiş 0 (Kes): lerp(1, _Hedef, ağırlık), Min karışım; geçiş 1 (Uzat): _Hedef × ağırlık, Max karışım
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SacFirca
    {
        internal const string AD = "Hidden/Berber/SacFirca";
        static Mesh sonAg;
        static int sonSurum = -1;
        static Matrix4x4 sonMatris;
        static Vector3[] dunya, kutuAlt, kutuUst;

        static T Al<T>(Dictionary<string, object> d, string ad, T vars) => d.TryGetValue(ad, out var v) && v is T t ? t : vars;

        /// <summary>
        /// This pass runs on the CPU, straight into the render texture's byte array at one byte per
        /// texel, instead of on the GPU; a texture with no byte array, or a null mesh, draws
        /// nothing.
        /// </summary>
        internal static void Ciz(RenderTexture rt, Mesh ag, Dictionary<string, object> d, int gecis)
        {
            if (rt?.Veri == null || ag == null) return;
            var nesne = Al(d, "_Nesne", Matrix4x4.identity);
            var merkez = Al(d, "_Merkez", new Vector4());
            var kaydir = Al(d, "_Kaydir", new Vector4());
            float hedef = Al(d, "_Hedef", 0f), yumusak = Al(d, "_Yumusak", 0f), cevir = Al(d, "_Cevir", 1f);
            Hazirla(ag, nesne);

            var c = new Vector3(merkez.x, merkez.y, merkez.z);
            float r = merkez.w, ic = r * (1f - yumusak), r2 = r * r, ic2 = ic * ic;
            bool kes = gecis == 0;
            byte tam = Bayt(hedef);
            int W = rt.width, H = rt.height;
            byte[] veri = rt.Veri;
            int[] u3 = ag.Ucgenler;
            Vector2[] uv = ag.uv;
            var k = new int[3];
            var px = new float[3];
            var py = new float[3];
            for (int t = 0; t < u3.Length / 3; t++)
            {
                // A triangle whose box lies outside the brush changes nothing.
                Vector3 a = kutuAlt[t], b = kutuUst[t];
                float dx = Math.Max(0, Math.Max(a.x - c.x, c.x - b.x)), dy = Math.Max(0, Math.Max(a.y - c.y, c.y - b.y)), dz = Math.Max(0, Math.Max(a.z - c.z, c.z - b.z));
                // Skipping here gives the same bytes: outside the ball the weight is 0, so Kes
                // yields 1 under a Min blend and Uzat yields 0 under a Max blend, and neither
                // changes a byte.
                if (dx * dx + dy * dy + dz * dz >= r2) continue;
                int i0 = k[0] = u3[t * 3], i1 = k[1] = u3[t * 3 + 1], i2 = k[2] = u3[t * 3 + 2];
                Vector3 w0 = dunya[i0], w1 = dunya[i1] - w0, w2 = dunya[i2] - w0;
                // The brush area is a ball, so three corners inside its full part mean the whole triangle is.
                bool sabit = (w0 - c).sqrMagnitude <= ic2 && (dunya[i1] - c).sqrMagnitude <= ic2 && (dunya[i2] - c).sqrMagnitude <= ic2;
                for (int j = 0; j < 3; j++)
                {
                    px[j] = (uv[k[j]].x + kaydir.x) * W;
                    float v = uv[k[j]].y + kaydir.y;
                    py[j] = (cevir < 0 ? 1f - v : v) * H;
                }
                float alan = (px[1] - px[0]) * (py[2] - py[0]) - (px[2] - px[0]) * (py[1] - py[0]);
                if (Math.Abs(alan) < 1e-9f) continue;
                // The world point, less the centre, is linear in the texel position: P = Q0 + Qx·x + Qy·y.
                float a1x = (py[2] - py[0]) / alan, a1y = -(px[2] - px[0]) / alan, a1c = -a1x * px[0] - a1y * py[0];
                float a2x = -(py[1] - py[0]) / alan, a2y = (px[1] - px[0]) / alan, a2c = -a2x * px[0] - a2y * py[0];
                Vector3 qx = w1 * a1x + w2 * a2x, qy = w1 * a1y + w2 * a2y, q0 = w0 - c + w1 * a1c + w2 * a2c;
                // A texel is written only when its centre (x + 0.5, y + 0.5) lies inside the
                // triangle; there is no partial coverage.
                int y0 = Math.Max(0, (int)Math.Ceiling(Math.Min(py[0], Math.Min(py[1], py[2])) - 0.5f));
                int y1 = Math.Min(H - 1, (int)Math.Floor(Math.Max(py[0], Math.Max(py[1], py[2])) - 0.5f));
                for (int y = y0; y <= y1; y++)
                {
                    float yc = y + 0.5f, sol = float.MaxValue, sag = float.MinValue;
                    for (int j = 0; j < 3; j++)
                    {
                        int n = (j + 1) % 3;
                        if (py[j] == py[n] || (py[j] - yc) * (py[n] - yc) > 0) continue;
                        float x = px[j] + (yc - py[j]) / (py[n] - py[j]) * (px[n] - px[j]);
                        sol = Math.Min(sol, x); sag = Math.Max(sag, x);
                    }
                    int x0 = Math.Max(0, (int)Math.Ceiling(sol - 0.5f)), x1 = Math.Min(W - 1, (int)Math.Floor(sag - 0.5f));
                    int satir = y * W;
                    if (sabit)
                    {
                        if (kes) for (int x = x0; x <= x1; x++) { if (veri[satir + x] > tam) veri[satir + x] = tam; }
                        else for (int x = x0; x <= x1; x++) { if (veri[satir + x] < tam) veri[satir + x] = tam; }
                        continue;
                    }
                    Vector3 p = q0 + qy * yc + qx * (x0 + 0.5f);
                    float pxx = p.x, pyy = p.y, pzz = p.z;
                    for (int x = x0; x <= x1; x++, pxx += qx.x, pyy += qx.y, pzz += qx.z)
                    {
                        float u2 = pxx * pxx + pyy * pyy + pzz * pzz;
                        if (u2 >= r2) continue;
                        float g = 1f;
                        if (u2 > ic2)
                        {
                            float s = ((float)Math.Sqrt(u2) - ic) / (r - ic);
                            g = 1f - s * s * (3f - 2f * s);
                        }
                        byte deger = Bayt(kes ? 1f + (hedef - 1f) * g : hedef * g);
                        int i = satir + x;
                        if (kes ? veri[i] > deger : veri[i] < deger) veri[i] = deger;
                    }
                }
            }
        }

        static byte Bayt(float v) => (byte)Math.Round(Math.Min(1f, Math.Max(0f, v)) * 255f, MidpointRounding.AwayFromZero);

        /// <summary>Dünya köşeleri ve üçgen kutuları, ağ ve matris değişmedikçe saklanır.</summary>
        static void Hazirla(Mesh ag, Matrix4x4 m)
        {
            // World positions and boxes are rebuilt only when the mesh, its surum or the matrix
            // changes; otherwise the arrays from the last call are reused.
            if (ag == sonAg && ag.surum == sonSurum && m.Equals(sonMatris)) return;
            sonAg = ag; sonSurum = ag.surum; sonMatris = m;
            var k = ag.Koseler;
            dunya = new Vector3[k.Length];
            for (int i = 0; i < k.Length; i++) dunya[i] = m.MultiplyPoint3x4(k[i]);
            var u3 = ag.Ucgenler;
            kutuAlt = new Vector3[u3.Length / 3];
            kutuUst = new Vector3[u3.Length / 3];
            for (int t = 0; t < kutuAlt.Length; t++)
            {
                Vector3 a = dunya[u3[t * 3]], b = dunya[u3[t * 3 + 1]], c = dunya[u3[t * 3 + 2]];
                kutuAlt[t] = new Vector3(Math.Min(a.x, Math.Min(b.x, c.x)), Math.Min(a.y, Math.Min(b.y, c.y)), Math.Min(a.z, Math.Min(b.z, c.z)));
                kutuUst[t] = new Vector3(Math.Max(a.x, Math.Max(b.x, c.x)), Math.Max(a.y, Math.Max(b.y, c.y)), Math.Max(a.z, Math.Max(b.z, c.z)));
            }
        }
    }
}
