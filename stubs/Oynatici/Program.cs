// Başlatıcı (stand-in for the Unity player): yer tutucu sahneyi kurar, oyunun başlangıç
// yöntemlerini çağırır, Application.Quit'e dek kareleri sürer ve standart girdiye yazılan
// satırları oyuncunun elleri sayar:
//   bas <tuş> <sn>           tuşu basılı tutar (w a s d up down left right)
//   surukle <dx> <dy> <sn>   sol fare düğmesiyle sn saniyede dx, dy piksel sürükler
//   bekle <sn>               oyun zamanı geçer
//   tikla <yazı>             o yazılı GUI düğmesine tıklar
//   ekran                    son karede ekranda yazanları (GUI) gösterir
//   cik                      çıkar
// -hizli ile kareler duvar saatini beklemez; Time.captureFramerate açıkken de beklemez.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Oynatici
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Sahne.Kur();
            Motor.Baslat(typeof(Berber.Oyun).Assembly);
            bool hizli = args.Contains("-hizli");
            var satirlar = new ConcurrentQueue<string>();
            new Thread(() => { string s; while ((s = Console.In.ReadLine()) != null) satirlar.Enqueue(s); }) { IsBackground = true }.Start();
            var eller = new Eller();
            var saat = Stopwatch.StartNew();
            double hedef = 0;
            while (!Motor.Bitti)
            {
                eller.Kare(satirlar);
                Motor.Kare();
                // As in Unity, a set captureFramerate lets game time run apart from the clock.
                if (hizli || Time.captureFramerate > 0) { hedef = saat.Elapsed.TotalSeconds; continue; }
                hedef += Time.deltaTime;
                double bekle = hedef - saat.Elapsed.TotalSeconds;
                if (bekle > 0) Thread.Sleep(TimeSpan.FromSeconds(bekle));
            }
            return 0;
        }
    }

    /// <summary>Yazılan satırları sırayla, oyun zamanında klavye ve fareye çevirir.</summary>
    public class Eller
    {
        string[] komut;
        float kalan, sure;

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Kare(ConcurrentQueue<string> satirlar)
        {
            var kb = Keyboard.current;
            var m = Mouse.current;
            while (komut == null && satirlar.TryDequeue(out var s)) Basla(s);
            kb.Birak();
            m.Birak();
            if (komut == null) return;
            float dt = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : 1f / 60f;
            if (komut[0] == "bas") kb.Tus(komut[1]).isPressed = true;
            else if (komut[0] == "surukle")
            {
                m.leftButton.isPressed = true;
                m.Kaydir(new Vector2(F(komut[1]), F(komut[2])) * (Mathf.Min(dt, kalan) / sure));
            }
            kalan -= dt;
            if (kalan <= 1e-4f) komut = null;
        }

        void Basla(string satir)
        {
            var p = satir.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return;
            try
            {
                switch (p[0])
                {
                    case "bas": komut = p; kalan = sure = F(p[2]); break;
                    case "surukle": komut = p; kalan = sure = F(p[3]); break;
                    case "bekle": komut = p; kalan = sure = F(p[1]); break;
                    case "tikla": GUI.Tikla(string.Join(" ", p.Skip(1))); break;
                    case "ekran": Console.WriteLine("[ekran] " + string.Join(" | ", GUI.Yazilar)); break;
                    case "cik": Application.Quit(); break;
                    default: Console.Error.WriteLine("Bilinmeyen satır: " + satir); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                komut = null;
                Console.Error.WriteLine("Satır anlaşılmadı: " + satir);
            }
        }
    }
}
