/*
 * Each test builds the world as Oyun does with Dunya.Kur, then sends gifts, events or cuts through
 * the Dunya and Arayuz helpers. It moves time on with Motor.Kare or Dunya.Sur and checks the texts
 * that GUI.Yazilar recorded.
 */
using System.Collections.Generic;
using System.Linq;
using Berber;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Berber.Tests
{
    /// <summary>Arayüz, Oyun'un kurduğu gibi: menü, gösterge, afiş, müşteri sözü, etiketler, sohbet.</summary>
    public class ArayuzTesti
    {
        /// <summary>
        /// Runs one frame so the UI draws again, then looks for the exact text. Any Assert.Contains
        /// right after it reads that same frame's texts without stepping another frame.
        /// </summary>
        static bool Yazili(string yazi) { Motor.Kare(); return GUI.Yazilar.Contains(yazi); }

        [Fact]
        public void Menu_hediyeleri_gosterir_basla_dugmesi_makineyi_serbest_birakir()
        {
            // menuyuKapat: false leaves the start menu up, and that keeps Makine input closed
            // until BAŞLA is clicked.
            Dunya.Kur(menuyuKapat: false);
            Assert.True(Yazili("Hand Hearts → Tonik"));
            Assert.True(Makine.GirisKapali);
            GUI.Tikla("BAŞLA");
            Motor.Kare();
            Assert.False(Makine.GirisKapali);
            Assert.True(Yazili("KALAN SAÇ " + Oyun.TOPLAM_TEL));

            Dunya.Kur(menuyuKapat: false);
            // On a fresh menu world, TestHazir must open input by itself and remove the BAŞLA
            // button without any click.
            Arayuz.Ornek.TestHazir();
            Assert.False(Makine.GirisKapali);
            Assert.False(Yazili("BAŞLA"));
        }

        [Fact]
        public void Gosterge_kalan_yedek_ve_etkiyi_yazar()
        {
            var oyun = Dunya.Kur();
            Dunya.Ver("TikTok");
            Dunya.Ver("Confetti");
            // Two seconds of frames give both gifts time to act before the gauge is read. The
            // spare-hair line must then read exactly 5000.
            Dunya.Sur(2f);
            Assert.True(Yazili("KALAN SAÇ " + oyun.Kalan));
            Assert.Contains("YEDEK SAÇ 5000", GUI.Yazilar);
            Assert.Contains(GUI.Yazilar, y => y.StartsWith("DEV MAKİNE "));
        }

        [Fact]
        public void Afis_musteri_sozu_ve_sohbet_olaydan_sonra_gorunur()
        {
            var oyun = Dunya.Kur();
            Dunya.Ver("Lion");
            Assert.True(Yazili("+50 PARLAYAN KAFA"));
            Assert.Contains("@deneme", GUI.Yazilar);
            // A 0.3 s cut must bring up a "Müşteri: " remark within 0.5 s of further waiting.
            Dunya.Kes(oyun, 0.3f);
            Assert.True(Dunya.Bekle(() => GUI.Yazilar.Any(y => y.StartsWith("Müşteri: ")), 0.5f));
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "chat", Metin = "selam", Kisi = new KKKisi { Id = "ali", Ad = "ali" } });
            Assert.True(Yazili("ali: selam"));
            // After 3.1 s the banner must be gone, so it shows for no longer than that.
            Dunya.Sur(3.1f);
            Assert.DoesNotContain("+50 PARLAYAN KAFA", GUI.Yazilar);
        }

        [Fact]
        public void Bilinmeyen_hediye_hicbir_sey_yapmaz()
        {
            var oyun = Dunya.Kur();
            var olaylar = new List<string>();
            oyun.Musteri += olaylar.Add;
            // Five of a gift name that has no mapping must leave every counter at its start value
            // and fire no Musteri event, even after three seconds.
            Dunya.Ver("Bilinmez Hediye", 5);
            Dunya.Sur(3f);
            Assert.Equal((Oyun.TOPLAM_TEL, 0, 0), (oyun.Kalan, oyun.Yedek, oyun.ParlayanKafa));
            Assert.Empty(olaylar);
        }

        [Fact]
        public void Etiket_Birak_ya_da_hedefi_yok_olunca_biter_seri_sonup_gider()
        {
            var oyun = Dunya.Kur();
            var hedef = new GameObject("hedef");
            var et = Arayuz.Ornek.EtiketEkle(oyun.AnaMakine.transform, "birakilan", "", 0.1f, 30f);
            Arayuz.Ornek.EtiketEkle(hedef.transform, "yok edilen", "", 0.1f, 30f);
            // A negative amount is shown with the minus sign character (−), not a hyphen, as the
            // later check on "−500 ali" expects.
            Arayuz.Ornek.Seri(oyun.Maske.KafaMerkez, "ali", "", -500);
            Assert.True(Yazili("birakilan"));
            Assert.Contains("yok edilen", GUI.Yazilar);
            Assert.Contains("−500 ali", GUI.Yazilar);
            // Birak(0f) ends the first label at once, and destroying its target ends the second.
            // Both must be gone after a single frame.
            et.Birak(0f);
            Object.Destroy(hedef);
            Motor.Kare();
            Assert.False(Yazili("birakilan"));
            Assert.DoesNotContain("yok edilen", GUI.Yazilar);
            // The −500 streak text must be gone within 1.5 s.
            Dunya.Sur(1.5f);
            Assert.DoesNotContain("−500 ali", GUI.Yazilar);
        }
    }
}
