// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): kare döngüsü (Motor), Time,
// Application, Screen, Debug, Resources, QualitySettings, FrameTimingManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity oynatıcısının kare döngüsü: başlangıç yöntemleri, Start, Update, eşyordamlar, OnGUI,
    /// kare sonu, yok etme. Başlatıcı (stubs/Oynatici) ve testler bunu sürer.
    /// </summary>
    public static class Motor
    {
        internal static readonly List<GameObject> Nesneler = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Davranislar = new List<MonoBehaviour>();
        static readonly List<Coroutine> esyordamlar = new List<Coroutine>();
        static readonly List<Object> yokEdilecek = new List<Object>();
        internal static readonly Dictionary<string, Object> Kaynaklar = new Dictionary<string, Object>();
        internal static double Zaman;
        internal static bool Cikis;
        /// <summary>Application.Quit çağrıldı ve kare döngüsü bitti.</summary>
        public static bool Bitti { get; private set; }

        /// <summary>Sahneyi boşaltır, zamanı ve aygıtları sıfırlar.</summary>
        public static void Sifirla()
        {
            foreach (var g in Nesneler.ToArray()) Temizle(g);
            Nesneler.Clear(); Davranislar.Clear(); esyordamlar.Clear(); yokEdilecek.Clear(); Kaynaklar.Clear();
            Zaman = 0; Cikis = Bitti = false;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0; Time.captureFramerate = 0;
            Rendering.AsyncGPUReadback.Bekleyenler.Clear();
            RenderTexture.active = null;
            InputSystem.Keyboard.current.Birak();
            InputSystem.Mouse.current.Birak();
            GUI.Sifirla();
            GUI.tiklanan = null;
        }

        /// <summary>Resources.Load'un bulacağı varlığı kaydeder.</summary>
        public static void Kaynak(string ad, Object o) => Kaynaklar[ad] = o;

        /// <summary>Derlemedeki RuntimeInitializeOnLoadMethod yöntemlerini çağırır.</summary>
        public static void Baslat(Assembly derleme)
        {
            var yontemler = derleme.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).OrderBy(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1);
            foreach (var (m, _) in yontemler) m.Invoke(null, null);
        }

        /// <summary>Tek kare: 1/60 sn (ya da 1/captureFramerate) ilerler.</summary>
        public static void Kare()
        {
            if (Bitti) return;
            float dt = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : 1f / 60f;
            Zaman += dt;
            Time.time = (float)Zaman;
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.frameCount++;
            Rendering.AsyncGPUReadback.Dagit(false);
            foreach (var b in Davranislar.ToArray())
                if (Calisir(b) && !b.basladi) { b.basladi = true; b.Cagir("Start"); }
            foreach (var b in Davranislar.ToArray()) if (Calisir(b) && b.basladi) b.Cagir("Update");
            Esyordamlar(false);
            GUI.Sifirla();
            foreach (var b in Davranislar.ToArray()) if (Calisir(b)) b.Cagir("OnGUI");
            GUI.tiklanan = null;
            Esyordamlar(true);
            ScreenCapture.KareSonu();
            foreach (var o in yokEdilecek.ToArray()) Temizle(o);
            yokEdilecek.Clear();
            if (!Cikis) return;
            foreach (var b in Davranislar.ToArray()) if (b) b.Cagir("OnApplicationQuit");
            foreach (var g in Nesneler.ToArray()) Temizle(g);
            Bitti = true;
        }

        static bool Calisir(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static Coroutine EsyordamBaslat(MonoBehaviour m, IEnumerator e)
        {
            var c = new Coroutine(m, e);
            // The first step runs at once, up to the first yield, as in Unity.
            c.Ilerle();
            c.kare = Time.frameCount;
            if (!c.bitti) esyordamlar.Add(c);
            return c;
        }

        internal static void EsyordamDurdur(MonoBehaviour m)
        {
            foreach (var c in esyordamlar) if (c.sahip == m) c.bitti = true;
        }

        static void Esyordamlar(bool kareSonu)
        {
            foreach (var c in esyordamlar.ToArray())
            {
                if (c.bitti) continue;
                if (!c.sahip || !c.sahip.gameObject.activeInHierarchy) { c.bitti = true; continue; }
                // A coroutine that yielded in this frame's Update waits for the next frame.
                if (kareSonu ? c.kareSonu : c.kare < Time.frameCount && c.Hazir) { c.Ilerle(); c.kare = Time.frameCount; }
            }
            esyordamlar.RemoveAll(c => c.bitti);
        }

        internal static void YokEt(Object o) { if (!yokEdilecek.Contains(o)) yokEdilecek.Add(o); }

        static void Temizle(Object o)
        {
            if (o.yokEdildi) return;
            switch (o)
            {
                case GameObject g:
                    foreach (Transform c in g.transform) Temizle(c.gameObject);
                    foreach (var c in g.bilesenler.ToArray()) if (!(c is Transform)) Temizle(c);
                    g.transform.SetParent(null, false);
                    g.yokEdildi = g.transform.yokEdildi = true;
                    Nesneler.Remove(g);
                    break;
                case Transform t:
                    Temizle(t.gameObject);
                    break;
                case MonoBehaviour b:
                    if (b.enabled && b.gameObject.activeInHierarchy) b.Cagir("OnDisable");
                    if (b.uyandi) b.Cagir("OnDestroy");
                    b.yokEdildi = true;
                    b.gameObject.bilesenler.Remove(b);
                    Davranislar.Remove(b);
                    break;
                case Component c:
                    c.yokEdildi = true;
                    c.gameObject.bilesenler.Remove(c);
                    break;
                default:
                    o.yokEdildi = true;
                    break;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>0 değilse her kare 1/captureFramerate sn sayılır.</summary>
        public static int captureFramerate { get; set; }
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Always true; Unity reports false while the player window does not have focus.
        /// </summary>
        public static bool isFocused => true;
        /// <summary>
        /// Creates the folder on every read, under the local application data folder with a fixed
        /// name, rather than Unity's path built from the company and product names.
        /// </summary>
        public static string persistentDataPath =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Berber")).FullName;
        /// <summary>
        /// Points beside the running executable's base directory, while a Unity standalone player
        /// keeps this folder inside its data folder.
        /// </summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static void Quit() => Motor.Cikis = true;
    }

    public static class Screen
    {
        static int Arg(string ad, int vars)
        {
            var a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, ad);
            return i >= 0 && i + 1 < a.Length && int.TryParse(a[i + 1], out int v) && v > 0 ? v : vars;
        }
        /// <summary>
        /// Read once from the command line, defaulting to 1920 by 1080, and fixed for the whole
        /// run; Unity reports the current window size, which changes when the window is resized.
        /// </summary>
        public static int width { get; } = Arg("-screen-width", 1920);
        public static int height { get; } = Arg("-screen-height", 1080);
    }

    public static class Debug
    {
        public static void Log(object m) => Console.Out.WriteLine(m);
        public static void LogWarning(object m) => Console.Error.WriteLine("Uyarı: " + m);
        public static void LogError(object m) => Console.Error.WriteLine("Hata: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine("Hata: " + e);
    }

    public static class Resources
    {
        public static T Load<T>(string ad) where T : Object => Motor.Kaynaklar.TryGetValue(ad, out var o) ? o as T : null;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Only stored: no shown code reads it, whereas Unity ties frame presentation to it.
        /// </summary>
        public static int vSyncCount { get; set; }
    }

    public struct FrameTiming
    {
        public double cpuFrameTime, gpuFrameTime;
    }

    /// <summary>Bu makinede kare zamanlaması yok: hiç ölçüm vermez.</summary>
    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint sayi, FrameTiming[] hedef) => 0;
    }
}
