// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): Shader, Material, dokular,
// RenderTexture, GL, Graphics, CommandBuffer, AsyncGPUReadback, NativeArray, ScreenCapture.
// Üç boyutlu sahne çizilmez; yalnız oyunun geri okuduğu saç maskesi gerçekten çizilir (SacFirca.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32, R8 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { R8, RGB24, RGBA32 }

    public class Shader : Object
    {
        /// <summary>
        /// This never returns null, whereas Unity returns null for a shader name it cannot find.
        /// </summary>
        public static Shader Find(string ad) => new Shader { name = ad };
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> Degerler = new Dictionary<string, object>();
        public void SetVector(string ad, Vector4 v) => Degerler[ad] = v;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> Degerler;
        public Shader shader { get; set; }
        public Material(Shader s) { shader = s; name = s?.name; Degerler = new Dictionary<string, object>(); }
        public Material(Material m) { shader = m.shader; name = m.name; Degerler = new Dictionary<string, object>(m.Degerler); }
        public void SetFloat(string ad, float v) => Degerler[ad] = v;
        public void SetVector(string ad, Vector4 v) => Degerler[ad] = v;
        public void SetMatrix(string ad, Matrix4x4 v) => Degerler[ad] = v;
        public void SetTexture(string ad, Texture v) => Degerler[ad] = v;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    /// <summary>RGBA32 piksel dokusu; satırlar alttan yukarı.</summary>
    public class Texture2D : Texture
    {
        internal byte[] Pikseller;
        public Texture2D(int w, int h) { width = w; height = h; Pikseller = new byte[w * h * 4]; }
        public byte[] EncodeToJPG(int kalite)
        {
            var akis = new MemoryStream();
            // stb writes rows from the top down, Unity keeps them from the bottom up.
            new ImageWriter().WriteJpg(Ters(), width, height, ColorComponents.RedGreenBlueAlpha, akis, kalite);
            return akis.ToArray();
        }
        internal byte[] Ters()
        {
            var t = new byte[Pikseller.Length];
            int satir = width * 4;
            for (int y = 0; y < height; y++) Buffer.BlockCopy(Pikseller, y * satir, t, (height - 1 - y) * satir, satir);
            return t;
        }
    }

    /// <summary>Tek kanallı (R8) hedef doku ve mip zinciri; 0..255 bayt.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        internal byte[] Veri;
        byte[][] mipler;
        internal bool MipIstendi;

        /// <summary>
        /// Depth, format and color space are ignored, so every render texture holds one byte per
        /// pixel even when ARGB32 is asked for.
        /// </summary>
        public RenderTexture(int w, int h, int derinlik, RenderTextureFormat f, RenderTextureReadWrite rw) { width = w; height = h; }
        public bool Create() { if (Veri == null) Veri = new byte[width * height]; return true; }
        public void Release() { Veri = null; mipler = null; }

        /// <summary>Mip düzeyi: 2x2 ortalamalarla, istendiğinde yeniden kurulur.</summary>
        internal byte[] Mip(int duzey)
        {
            if (duzey == 0) return Veri;
            if (mipler == null || MipIstendi)
            {
                MipIstendi = false;
                var liste = new List<byte[]>();
                byte[] onceki = Veri;
                for (int w = width, h = height; w > 1 && h > 1; w /= 2, h /= 2)
                {
                    int w2 = w / 2, h2 = h / 2;
                    var m = new byte[w2 * h2];
                    for (int y = 0; y < h2; y++)
                        for (int x = 0; x < w2; x++)
                        {
                            int i = 2 * y * w + 2 * x;
                            m[y * w2 + x] = (byte)((onceki[i] + onceki[i + 1] + onceki[i + w] + onceki[i + w + 1] + 2) >> 2);
                        }
                    liste.Add(m);
                    onceki = m;
                }
                mipler = liste.ToArray();
            }
            return mipler[Math.Min(duzey, mipler.Length) - 1];
        }
    }

    public static class GL
    {
        public static void Clear(bool derinlik, bool renk, Color c)
        {
            var rt = RenderTexture.active;
            // Only the red component is written and depth is ignored. With no active render
            // texture nothing happens, whereas Unity clears the screen.
            if (renk && rt?.Veri != null) Array.Fill(rt.Veri, (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f));
        }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer cb) { foreach (var k in cb.Komutlar.ToArray()) k(); }
    }

    public static class ScreenCapture
    {
        static readonly List<(string, int)> bekleyen = new List<(string, int)>();
        /// <summary>Çizilen ekranın düz rengi: üç boyutlu sahne çizilmez.</summary>
        static readonly byte[] ZEMIN = { 40, 44, 52, 255 };

        public static void CaptureScreenshot(string yol, int kat = 1) => bekleyen.Add((yol, kat));

        public static Texture2D CaptureScreenshotAsTexture(int kat = 1)
        {
            var t = new Texture2D(Screen.width * Math.Max(1, kat), Screen.height * Math.Max(1, kat));
            for (int i = 0; i < t.Pikseller.Length; i += 4) Buffer.BlockCopy(ZEMIN, 0, t.Pikseller, i, 4);
            return t;
        }

        /// <summary>Kare sonunda: PNG ve yanında o karede GUI'nin yazdıkları (.txt).</summary>
        internal static void KareSonu()
        {
            foreach (var (yol, kat) in bekleyen)
            {
                var t = CaptureScreenshotAsTexture(kat);
                using (var f = File.Create(yol))
                    new ImageWriter().WritePng(t.Ters(), t.width, t.height, ColorComponents.RedGreenBlueAlpha, f);
                File.WriteAllLines(Path.ChangeExtension(yol, ".txt"), GUI.Yazilar);
            }
            bekleyen.Clear();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public class CommandBuffer
    {
        internal readonly List<Action> Komutlar = new List<Action>();
        RenderTexture hedef;
        public string name { get; set; }
        public void Clear() => Komutlar.Clear();
        public void Release() => Komutlar.Clear();
        /// <summary>
        /// The mip argument is ignored and drawing always goes to level 0, unlike Unity, which
        /// renders into the given mip level.
        /// </summary>
        public void SetRenderTarget(RenderTexture rt, int mip) => Komutlar.Add(() => hedef = rt);
        public void GenerateMips(RenderTexture rt) => Komutlar.Add(() => rt.MipIstendi = true);
        public void DrawMesh(Mesh ag, Matrix4x4 matris, Material m, int altAg, int gecis, MaterialPropertyBlock mpb)
        {
            // Values are taken now, as Unity records them with the command.
            var degerler = new Dictionary<string, object>(m.Degerler);
            if (mpb != null) foreach (var d in mpb.Degerler) degerler[d.Key] = d.Value;
            string golgelendirici = m.shader?.name;
            // Only meshes whose shader is named SacFirca.AD are drawn; every other draw is
            // dropped, where Unity would draw them all.
            Komutlar.Add(() => { if (golgelendirici == SacFirca.AD) SacFirca.Ciz(hedef, ag, degerler, gecis); });
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        readonly byte[] veri;
        internal readonly int Kare;
        internal AsyncGPUReadbackRequest(byte[] v, int kare) { veri = v; Kare = kare; }
        public bool hasError => veri == null;
        /// <summary>
        /// Only byte works here: any other T fails the cast, whereas Unity reinterprets the bytes
        /// as T.
        /// </summary>
        public Unity.Collections.NativeArray<T> GetData<T>(int katman = 0) where T : struct =>
            (Unity.Collections.NativeArray<T>)(object)new Unity.Collections.NativeArray<byte>(veri);
    }

    /// <summary>İstek anındaki mip kopyası, sonraki bir karede geri çağrıya verilir.</summary>
    public static class AsyncGPUReadback
    {
        internal static readonly List<(AsyncGPUReadbackRequest, Action<AsyncGPUReadbackRequest>)> Bekleyenler =
            new List<(AsyncGPUReadbackRequest, Action<AsyncGPUReadbackRequest>)>();

        public static AsyncGPUReadbackRequest Request(Texture kaynak, int mip, TextureFormat bicim, Action<AsyncGPUReadbackRequest> geri)
        {
            var rt = kaynak as RenderTexture;
            // The requested format is ignored and the bytes are handed over as stored, where Unity
            // converts to the asked format.
            var r = new AsyncGPUReadbackRequest(rt?.Veri != null ? (byte[])rt.Mip(mip).Clone() : null, Time.frameCount);
            Bekleyenler.Add((r, geri));
            return r;
        }

        public static void WaitAllRequests() => Dagit(true);

        internal static void Dagit(bool hepsi)
        {
            var hazir = Bekleyenler.Where(b => hepsi || b.Item1.Kare < Time.frameCount).ToList();
            foreach (var b in hazir) Bekleyenler.Remove(b);
            foreach (var (r, geri) in hazir) geri?.Invoke(r);
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] dizi;
        public NativeArray(T[] d) { dizi = d; }
        public int Length => dizi.Length;
        public T this[int i] => dizi[i];
    }
}
