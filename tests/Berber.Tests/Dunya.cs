/*
 * Builds a fresh game world per test and steps it a fixed 60 frames per second. Kur resets Motor,
 * loads the settings file, builds the scene, starts the engine over the game assembly and waits
 * for the mask, so every test works against Oyun.Ornek and Arayuz.Ornek. Sur and Bekle turn
 * seconds into frame counts. Test parallelism is off because all tests share these singletons and
 * Console.Out.
 */
using System;
using System.IO;
using Berber;
using ObneRex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Berber.Tests
{
    /// <summary>Oyunu başlatıcının sahnesinde, Oyun.Baslat'ın kurduğu gibi kurar ve kareleri sürer.</summary>
    static class Dunya
    {
        public static Oyun Kur(bool menuyuKapat = true, string ayar = null)
        {
            // Reset runs before settings load and scene build.
            Motor.Sifirla();
            KKAyar.Yukle(ayar ?? Path.Combine(Application.streamingAssetsPath, KKAyar.DOSYA));
            Oynatici.Sahne.Kur();
            Motor.Baslat(typeof(Oyun).Assembly);
            var oyun = Oyun.Ornek;
            // Fails setup if the mask is not ready within 60 frames.
            Assert.True(Bekle(() => oyun.Maske.Hazir, 1f));
            if (menuyuKapat) Arayuz.Ornek.TestHazir();
            return oyun;
        }

        public static void Sur(float sn)
        {
            // Rounds up: 1 s runs 60 frames, 3.5 s runs 210, and zero or negative runs none.
            for (int i = Mathf.CeilToInt(sn * 60f); i > 0; i--) Motor.Kare();
        }

        /// <summary>Koşul olana dek en çok sn saniye kare sürer.</summary>
        public static bool Bekle(Func<bool> kosul, float sn)
        {
            // An already true condition runs no frames. The last call reports the state after the
            // final frame.
            for (int i = Mathf.CeilToInt(sn * 60f); i > 0 && !kosul(); i--) Motor.Kare();
            return kosul();
        }

        public static void Ver(string hediye, int adet = 1) => Arayuz.Ornek.TestOlay(new KKOlay
        {
            Tur = "gift", HediyeAd = hediye, Adet = adet, Jeton = 1, Kisi = new KKKisi { Id = "deneme", Ad = "deneme", Avatar = "" }
        });

        /// <summary>Kafanın tepesinden derinin oran kadarını keser.</summary>
        public static void Kes(Oyun oyun, float oran) =>
            oyun.Maske.Kes(Oynatici.Sahne.KAFA + Vector3.up * Oynatici.Sahne.YARICAP, oyun.Maske.Yaricap(oran), 0f, 0f);

        /// <summary>Eylem sırasında konsola yazılanlar.</summary>
        public static string Gunluk(Action eylem)
        {
            var eski = Console.Out;
            var yazi = new StringWriter();
            Console.SetOut(yazi);
            // The old writer comes back even if the action throws.
            try { eylem(); }
            finally { Console.SetOut(eski); }
            return yazi.ToString();
        }

        /// <summary>Geçici bir ayar dosyası yazar, yolunu döndürür.</summary>
        public static string Ayar(string json)
        {
            // The GUID keeps each path unique. The file is left in place.
            string yol = Path.Combine(Path.GetTempPath(), "kk_ayar_" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(yol, json);
            return yol;
        }
    }
}
