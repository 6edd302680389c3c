/*
 * Checks the core game loop in-process. At startup the mask calibrates and the head has full hair.
 * Keyboard and mouse cut only after the menu closes. Threshold events fire once per rise. A bald
 * head either celebrates and counts when no usable reserve exists, or regrows from the reserve.
 * Head plus reserve stay capped at EN_COK_TEL.
 */
using System.Collections.Generic;
using Berber;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Berber.Tests
{
    /// <summary>Oyunun akışı: başlangıç, kesme, eşikler, parlayan kafa, yedek saç.</summary>
    public class OyunTesti
    {
        /// <summary>
        /// Same top-of-head point Dunya.Kes cuts from, used here to regrow with Uzat.
        /// </summary>
        static Vector3 Tepe => Oynatici.Sahne.KAFA + Vector3.up * Oynatici.Sahne.YARICAP;

        [Fact]
        public void Baslangicta_maske_kalibre_olur_ve_kafa_tam_saclidir()
        {
            Oyun oyun = null;
            // Setup output is captured so the calibration log line can be matched.
            string gunluk = Dunya.Gunluk(() => oyun = Dunya.Kur(menuyuKapat: false));
            Assert.Contains("KK saç maskesi: UV yönü düz", gunluk);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.Kalan);
            Assert.Equal(0f, oyun.KesilenOran);
            Motor.Kare();
            // One more frame lets GUI collect the menu text.
            Assert.Contains("BAŞLA", GUI.Yazilar);
        }

        [Fact]
        public void Tus_ve_surukleme_menu_kapaliyken_sac_keser()
        {
            var oyun = Dunya.Kur(menuyuKapat: false);
            Keyboard.current.dKey.isPressed = true;
            // The key is held for 60 frames while the menu is up, and no hair is lost.
            Dunya.Sur(1f);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.Kalan);

            Arayuz.Ornek.TestHazir();
            Dunya.Sur(1f);
            Keyboard.current.Birak();
            int tustan = oyun.Kalan;
            Assert.True(tustan < Oyun.TOPLAM_TEL);

            Mouse.current.leftButton.isPressed = true;
            // Dragging with the left button held cuts further than the key did.
            Mouse.current.Kaydir(new Vector2(-6f, 3f));
            Dunya.Sur(1f);
            Mouse.current.Birak();
            Dunya.Sur(0.1f);
            Assert.True(oyun.Kalan < tustan);
        }

        [Fact]
        public void Esik_yalniz_dilim_yukselirken_bir_kez_duyurulur()
        {
            var oyun = Dunya.Kur();
            var olaylar = new List<string>();
            oyun.Musteri += olaylar.Add;
            Dunya.Kes(oyun, 0.25f);
            Dunya.Sur(0.5f);
            // A 25% cut reads between 0.25 and 0.35 after 30 frames.
            Assert.InRange(oyun.KesilenOran, 0.25f, 0.35f);
            Assert.Equal(new[] { "esik1" }, olaylar);

            // Falling back a little below 25 % and rising again is not announced again.
            oyun.Maske.Uzat(Tepe, oyun.Maske.Yaricap(0.07f), 1f, 0f);
            // The small regrow drops the cut to 20–25%. Crossing 25% again then raises nothing
            // new.
            Dunya.Sur(0.2f);
            Assert.InRange(oyun.KesilenOran, 0.2f, 0.25f);
            Dunya.Kes(oyun, 0.25f);
            Dunya.Sur(0.2f);
            Assert.Equal(new[] { "esik1" }, olaylar);

            // Past 50 %, and after a full regrow past 25 % once more.
            Dunya.Kes(oyun, 0.5f);
            Dunya.Sur(0.2f);
            // Radius 10 regrows the whole head. After that, esik1 fires again on the next 25% cut.
            oyun.Maske.Uzat(Tepe, 10f, 1f, 0f);
            Dunya.Sur(0.2f);
            Dunya.Kes(oyun, 0.25f);
            Dunya.Sur(0.2f);
            Assert.Equal(new[] { "esik1", "esik2", "esik1" }, olaylar);
        }

        [Fact]
        public void Kel_kafa_yedeksiz_parlar_kutlanir_ve_yeniden_gurlesir()
        {
            var oyun = Dunya.Kur();
            var afisler = new List<string>();
            oyun.Afis += (b, s, v) => afisler.Add(b);
            // A reserve under 10,000 is dropped.
            Dunya.Ver("TikTok");
            // On a full head, TikTok puts 5000 into Yedek.
            Dunya.Sur(2f);
            Assert.Equal(5000, oyun.Yedek);

            // Radius 10 from the head centre cuts every strand.
            oyun.Maske.Kes(oyun.Maske.KafaMerkez, 10f, 0f, 0f);
            // The celebration starts within 30 frames. The 5000 reserve is dropped, the count
            // becomes 1, and exactly one banner shows.
            Assert.True(Dunya.Bekle(() => oyun.Kutlamada, 0.5f));
            Assert.Equal(1, oyun.ParlayanKafa);
            Assert.Equal(0, oyun.Yedek);
            Assert.Equal(new[] { "PARLAYAN KAFA" }, afisler);
            Dunya.Sur(1f);
            Assert.True(oyun.PlandaMi);

            // After the celebration plus 2.5 s, the head is full again and the count is unchanged.
            Dunya.Sur(Oyun.KutlamaSuresi + 2.5f);
            Assert.False(oyun.Kutlamada);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.Kalan);
            Assert.Equal(1, oyun.ParlayanKafa);
        }

        [Fact]
        public void Yedek_sac_tasani_tutar_kel_kafayi_gurlestirir_ve_kesimde_erir()
        {
            var oyun = Dunya.Kur();
            var afisler = new List<string>();
            oyun.Afis += (b, s, v) => afisler.Add(b);
            // Head and reserve hold at most EN_COK_TEL.
            Dunya.Ver("Hand Hearts", 600);
            Dunya.Sur(4f);
            Assert.Equal(Oyun.EN_COK_TEL - Oyun.TOPLAM_TEL, oyun.Yedek);
            Assert.Equal(Oyun.EN_COK_TEL, oyun.Kalan);

            oyun.Maske.Kes(oyun.Maske.KafaMerkez, 10f, 0f, 0f);
            Dunya.Sur(2.5f);
            Assert.Equal(new[] { "YEDEK SAÇ" }, afisler);
            Assert.False(oyun.Kutlamada);
            // The bald head refills with TOPLAM_TEL taken from the reserve. The YEDEK SAÇ banner
            // shows instead of a celebration.
            Assert.Equal(Oyun.EN_COK_TEL - 2 * Oyun.TOPLAM_TEL, oyun.Yedek);
            Assert.Equal(Oyun.TOPLAM_TEL, oyun.KafadakiTel);

            // A cut larger than the head takes the rest from the reserve.
            int once = oyun.Yedek;
            Dunya.Ver("Corgi");
            Dunya.Sur(3.5f);
            // Corgi's cut goes beyond the head, so the reserve shrinks by between 299×5000 −
            // TOPLAM_TEL and 299×5000.
            Assert.InRange(once - oyun.Yedek, 299 * 5000 - Oyun.TOPLAM_TEL, 299 * 5000);
        }
    }
}
