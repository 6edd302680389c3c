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
        public static Oyun Kur(bool menuyuKapat = true)
        {
            Motor.Sifirla();
            KKAyar.Yukle(Path.Combine(Application.streamingAssetsPath, KKAyar.DOSYA));
            Oynatici.Sahne.Kur();
            Motor.Baslat(typeof(Oyun).Assembly);
            var oyun = Oyun.Ornek;
            Assert.True(Bekle(() => oyun.Maske.Hazir, 1f));
            if (menuyuKapat) Arayuz.Ornek.TestHazir();
            return oyun;
        }

        public static void Sur(float sn)
        {
            for (int i = Mathf.CeilToInt(sn * 60f); i > 0; i--) Motor.Kare();
        }

        /// <summary>Koşul olana dek en çok sn saniye kare sürer.</summary>
        public static bool Bekle(Func<bool> kosul, float sn)
        {
            for (int i = Mathf.CeilToInt(sn * 60f); i > 0 && !kosul(); i--) Motor.Kare();
            return kosul();
        }

        public static KKOlay Hediye(string ad, int adet = 1) => new KKOlay
        {
            Tur = "gift", HediyeAd = ad, Adet = adet, Jeton = 1, Kisi = new KKKisi { Id = "deneme", Ad = "deneme", Avatar = "" }
        };

        public static void Ver(string hediye, int adet = 1) => Arayuz.Ornek.TestOlay(Hediye(hediye, adet));
    }
}
