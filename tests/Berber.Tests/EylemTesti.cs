/*
 * Drives each gift action end to end. A test builds a world, optionally with a temp settings JSON
 * that maps gift names to actions and sets action multipliers. It sends gifts as fake events, runs
 * frames, then checks head hair, reserve, machine scale, the active effect or the shining-head
 * count. Kur also records every Musteri event name, so tests can assert which events fired.
 */
using System.Collections.Generic;
using System.Linq;
using Berber;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Berber.Tests
{
    /// <summary>HediyeEylem.Uygula'nın 14 aksiyonu, her biri bir hediyeyle.</summary>
    public class EylemTesti
    {
        /// <summary>
        /// Passes ayar through to Dunya.Kur, so null keeps the default settings file.
        /// </summary>
        static (Oyun, List<string>) Kur(string ayar = null)
        {
            var oyun = Dunya.Kur(ayar: ayar);
            var olaylar = new List<string>();
            // The list keeps Musteri names in the order they were raised.
            oyun.Musteri += olaylar.Add;
            return (oyun, olaylar);
        }

        [Theory]
        [InlineData("TikTok", "yumak")]
        [InlineData("Hand Hearts", "tonik")]
        public void Sac_ekleyen_hediye_kafayi_gurlestirir(string hediye, string olay)
        {
            var (oyun, olaylar) = Kur();
            // Cuts half the head first so the added hair grows on the head. On a full head, a gift
            // goes to Yedek instead, as OyunTesti shows.
            Dunya.Kes(oyun, 0.5f);
            Dunya.Sur(0.2f);
            int once = oyun.KafadakiTel;
            Dunya.Ver(hediye);
            Dunya.Sur(4f);
            // A gain of more than 2000 strands within 240 frames counts as thickening.
            Assert.True(oyun.KafadakiTel > once + 2000);
            Assert.Contains(olay, olaylar);
        }

        [Theory]
        [InlineData("Rose", "su")]
        [InlineData("Finger Heart", "yumurta")]
        [InlineData("Doughnut", "kopuk")]
        [InlineData("Corgi", "kova")]
        [InlineData("Money Gun", "tokat")]
        public void Kesen_hediye_saci_azaltir(string hediye, string olay)
        {
            var (oyun, olaylar) = Kur();
            Dunya.Ver(hediye);
            // Waits up to 360 frames for the event, then 12 more frames so the cut shows in Kalan.
            Assert.True(Dunya.Bekle(() => olaylar.Contains(olay), 6f));
            Dunya.Sur(0.2f);
            Assert.True(oyun.Kalan < Oyun.TOPLAM_TEL);
        }

        [Fact]
        public void Sifirla_kafayi_yeniden_gurlestirir_ve_cilayi_sondurur()
        {
            // This mapping makes Rose run Sifirla and Perfume run Cila.
            var (oyun, olaylar) = Kur(Dunya.Ayar("{\"hediyeler\": {\"Rose\": \"Sifirla\", \"Perfume\": \"Cila\"}}"));
            Dunya.Kes(oyun, 0.5f);
            Dunya.Ver("Perfume");
            Dunya.Sur(0.5f);
            Assert.True(HediyeEylem.Ornek.CilaAcik);
            Dunya.Ver("Rose");
            // No frame runs between the gift and this check, so Sifirla turns Cila off inside the
            // gift call.
            Assert.False(HediyeEylem.Ornek.CilaAcik);
            Dunya.Sur(2.5f);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.Kalan);
            Assert.Contains("sifirla", olaylar);
        }

        [Theory]
        [InlineData("Confetti", 1.8f, "DEV MAKİNE")]
        [InlineData("Rosa", 0.55f, "MİNİ MAKİNE")]
        public void Makine_boyu_sure_boyunca_degisir(string hediye, float olcek, string etki)
        {
            var (oyun, _) = Kur();
            Dunya.Ver(hediye);
            // The scale applies inside the gift call. It still holds at 19.5 s and is back to 1 by
            // 20.1 s.
            Assert.Equal(olcek, oyun.AnaMakine.Olcek);
            Assert.Equal(etki, HediyeEylem.Ornek.AktifEtki.Item1);
            Dunya.Sur(19.5f);
            Assert.Equal(olcek, oyun.AnaMakine.Olcek);
            Dunya.Sur(0.6f);
            Assert.Equal(1f, oyun.AnaMakine.Olcek);
        }

        [Fact]
        public void Yardimci_makine_kendi_keser_ve_suresi_bitince_gider()
        {
            var (oyun, _) = Kur();
            Dunya.Ver("Hat and Mustache");
            // The main machine plus the helper give two. After 21 s only one remains.
            Assert.Equal(2, Object.FindObjectsByType<Makine>(FindObjectsSortMode.None).Length);
            Assert.Equal("ÇIRAK", HediyeEylem.Ornek.AktifEtki.Item1);
            Dunya.Sur(5f);
            Assert.True(oyun.Kalan < Oyun.TOPLAM_TEL);
            Dunya.Sur(16f);
            Assert.Single(Object.FindObjectsByType<Makine>(FindObjectsSortMode.None));
        }

        [Fact]
        public void Cila_acikken_sac_eklenmez()
        {
            var (oyun, _) = Kur();
            Dunya.Ver("Perfume");
            Assert.Equal("CİLA", HediyeEylem.Ornek.AktifEtki.Item1);
            Dunya.Ver("TikTok");
            Dunya.Ver("Hand Hearts");
            Dunya.Sur(4f);
            // While Cila is on, neither hair-adding gift reaches the reserve or the head.
            Assert.Equal(0, oyun.Yedek);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.Kalan);
        }

        [Fact]
        public void WinEkle_adet_basina_elli_parlayan_kafa_ekler()
        {
            var (oyun, _) = Kur();
            Dunya.Ver("Lion", 2);
            // Adet 2 gives 2 × WIN_EKLE.
            Assert.Equal(2 * HediyeEylem.WIN_EKLE, oyun.ParlayanKafa);
        }

        [Fact]
        public void WinSil_parlayan_kafalari_siler()
        {
            var (oyun, _) = Kur();
            // Seeds 7 so that Galaxy clearing the count to zero is visible.
            oyun.WinEkle(7);
            Dunya.Ver("Galaxy");
            Assert.Equal(0, oyun.ParlayanKafa);
        }

        [Fact]
        public void Hediye_ayardaki_aksiyona_jetonu_ve_carpanlariyla_gider()
        {
            var (oyun, _) = Kur(Dunya.Ayar(
                "{\"hediyeler\": {\"Rose\": \"WinEkle\", \"Confetti\": \"Buyut\"}, \"eylemler\": {\"WinEkle\": {\"guc\": 2}, \"Buyut\": {\"sure\": 0.5}}}"));
            // Lowercase "rose" still resolves to WinEkle. 3 gifts × guc 2 × WIN_EKLE sets the
            // count. With sure 0.5, Confetti's scale is back to 1 by 10.1 s, whereas by default it
            // still held at 19.5 s.
            Dunya.Ver("rose", 3);
            Assert.Equal(3 * 2 * HediyeEylem.WIN_EKLE, oyun.ParlayanKafa);
            Dunya.Ver("Confetti");
            Dunya.Sur(10.1f);
            Assert.Equal(1f, oyun.AnaMakine.Olcek);
            // Unknown and unmapped gifts do nothing.
            Dunya.Ver("Lion");
            // Lion added shining heads by default, but it is absent from this map, so this
            // settings file replaces the default mapping rather than extending it.
            Assert.Equal(3 * 2 * HediyeEylem.WIN_EKLE, oyun.ParlayanKafa);
        }

        [Fact]
        public void JetonBul_gelen_jetonu_ya_da_hediye_adinin_jetonunu_verir()
        {
            // An incoming 7 is kept. Finger Heart with 1 gives 5. A name written with underscores,
            // a hyphen and lowercase still gives 99. An unknown name or null name gives 1, even
            // with 0 or -3.
            Assert.Equal(7, HediyeEylem.JetonBul("Rose", 7));
            Assert.Equal(5, HediyeEylem.JetonBul("Finger Heart", 1));
            Assert.Equal(99, HediyeEylem.JetonBul("hat_and-mustache", 0));
            Assert.Equal(1, HediyeEylem.JetonBul("Bilinmez", 0));
            Assert.Equal(1, HediyeEylem.JetonBul(null, -3));
        }
    }
}
