using System.Collections.Generic;
using System.IO;
using Berber;
using UnityEngine;

namespace ObneRex
{
    /// <summary>
    /// Ayarlar: StreamingAssets/kk_ayar.json bir kez okunur. Aktarıcının adresi, hediye → aksiyon
    /// tablosu ve aksiyon başına güç ve süre çarpanları.
    /// </summary>
    public static class KKAyar
    {
        public const string DOSYA = "kk_ayar.json";
        static bool okundu;
        static string adres = "ws://127.0.0.1:21213/";
        /// <summary>Anlaşılan hediye adı → (dosyadaki ad, aksiyon).</summary>
        static readonly Dictionary<string, (string, string)> hediyeler = new Dictionary<string, (string, string)>();
        static readonly Dictionary<string, (float, float)> carpanlar = new Dictionary<string, (float, float)>();

        /// <summary>Aktarıcının WebSocket adresi.</summary>
        public static string Adres { get { Oku(); return adres; } }

        /// <summary>Aksiyonun gücü (telini katlar); ayarda yoksa 1.</summary>
        public static float Guc(string aksiyon) { Oku(); return carpanlar.TryGetValue(aksiyon ?? "", out var c) ? c.Item1 : 1f; }

        /// <summary>Aksiyonun süre çarpanı; ayarda yoksa 1.</summary>
        public static float Sure(string aksiyon) { Oku(); return carpanlar.TryGetValue(aksiyon ?? "", out var c) ? c.Item2 : 1f; }

        /// <summary>Hediyenin aksiyonu; tabloda olmayan hediyede null.</summary>
        public static string Aksiyon(string hediyeAd) { Oku(); return hediyeler.TryGetValue(Anla(hediyeAd), out var h) ? h.Item2 : null; }

        /// <summary>Tablodaki hediyeler, dosyadaki adlarıyla: (hediye, aksiyon).</summary>
        public static IEnumerable<(string, string)> Hediyeler { get { Oku(); return hediyeler.Values; } }

        // The same normalising as HediyeEylem.JetonBul: lower case, no spaces, underscores or dashes.
        static string Anla(string ad) => (ad ?? "").ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "");

        static void Oku() { if (!okundu) Yukle(Path.Combine(Application.streamingAssetsPath, DOSYA)); }

        /// <summary>Ayar dosyasını okur; önceki tablonun yerine geçer.</summary>
        public static void Yukle(string yol)
        {
            okundu = true;
            hediyeler.Clear();
            carpanlar.Clear();
            if (!File.Exists(yol)) { Debug.LogWarning("KK: ayar dosyası yok " + yol); return; }
            var kok = KKJson.D(KKJson.Oku(File.ReadAllText(yol)));
            if (kok.TryGetValue("adres", out var a) && a is string s) adres = s;
            if (kok.TryGetValue("hediyeler", out var h))
                foreach (var d in KKJson.D(h)) hediyeler[Anla(d.Key)] = (d.Key, d.Value as string);
            if (kok.TryGetValue("eylemler", out var e))
                foreach (var d in KKJson.D(e))
                {
                    var c = KKJson.D(d.Value);
                    carpanlar[d.Key] = (c.TryGetValue("guc", out var g) ? KKJson.F(g) : 1f, c.TryGetValue("sure", out var su) ? KKJson.F(su) : 1f);
                }
        }
    }
}
