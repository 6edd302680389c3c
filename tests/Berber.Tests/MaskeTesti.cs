using Berber;
using UnityEngine;
using Xunit;

namespace Berber.Tests
{
    /// <summary>Saç maskesi, Oyun'un kurduğu gibi: fırça kesip uzatır, ölçüm Oran'ı verir.</summary>
    public class MaskeTesti
    {
        [Fact]
        public void Kes_sonra_Uzat_ayni_noktada_orani_dusurur_ve_geri_getirir()
        {
            var oyun = Dunya.Kur();
            var p = Oynatici.Sahne.KAFA + new Vector3(0f, 0.6f, 0.8f) * Oynatici.Sahne.YARICAP;
            oyun.Maske.Kes(p, 0.03f, 0f, 0.35f);
            Dunya.Sur(0.1f);
            Assert.InRange(oyun.Maske.Oran, 0.9f, 0.995f);
            // A soft edge grows back only under the full part of a wider brush.
            oyun.Maske.Uzat(p, 0.05f, 1f, 0.35f);
            Dunya.Sur(0.1f);
            Assert.Equal(1f, oyun.Maske.Oran);
        }

        [Fact]
        public void Tam_kesimden_sonra_Uzat_hedef_boyda_tel_verir()
        {
            var oyun = Dunya.Kur();
            // Both in one frame, so the game never sees a bald head.
            oyun.Maske.Kes(oyun.Maske.KafaMerkez, 10f, 0f, 0f);
            oyun.Maske.Uzat(oyun.Maske.KafaMerkez, 10f, 0.505f, 0f);
            Dunya.Sur(0.1f);
            Assert.InRange(oyun.KafadakiTel, 49500, 50500);
        }
    }
}
