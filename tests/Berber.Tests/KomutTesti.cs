/*
 * Covers the command-line modes by running the player program in a separate dotnet process. Each
 * run writes into a fresh temp folder, and the test checks the files and output it leaves there.
 * The other two tests run in-process through Dunya. One captures the periodic measurement log. The
 * other checks the generated sound clips and the three-channel audio pool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Berber;
using UnityEngine;
using Xunit;

namespace Berber.Tests
{
    /// <summary>Komut satırı kipleri (başlatıcıyla, ayrı süreçte), ölçüm günlüğü ve sesler.</summary>
    public class KomutTesti
    {
        /// <summary>Başlatıcıyı küçük bir ekranla, duvar saatini beklemeden çalıştırır; çıktısını döndürür.</summary>
        static string Baslat(string argumanlar)
        {
            // Every run gets -hizli and a 160×90 screen.
            var bilgi = new ProcessStartInfo("dotnet", $"\"{typeof(Oynatici.Program).Assembly.Location}\" {argumanlar} -hizli -screen-width 160 -screen-height 90")
            {
                RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false
            };
            using var p = Process.Start(bilgi);
            // Closing stdin at once means the process never blocks on input.
            p.StandardInput.Close();
            // Output is read to the end before waiting. Waiting first can stall once the pipe
            // buffer fills.
            string cikti = p.StandardOutput.ReadToEndAsync().Result;
            // Allows up to five minutes, and any nonzero exit code fails.
            Assert.True(p.WaitForExit(300_000));
            Assert.Equal(0, p.ExitCode);
            return cikti;
        }

        /// <summary>
        /// A GUID-named folder is created per call, so runs never see each other's files.
        /// </summary>
        static string Klasor() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "berber_" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void Otomatik_kip_butun_akisi_gorunturleriyle_surer_ve_cikar()
        {
            string k = Klasor();
            string cikti = Baslat($"-otomatik \"{k}\" -sure 0");
            foreach (var ad in new[] { "00_menu", "01_baslangic", "10_Rose", "18a_tokat_kurma", "23_Galaxy", "30_ense", "40_kutlama_bas", "41_kutlama_on", "42_yeni_tur" })
                Assert.True(File.Exists(Path.Combine(k, ad + ".png")), ad);
            Assert.Contains("BAŞLA", File.ReadAllText(Path.Combine(k, "00_menu.txt")));
            Assert.Contains("KK otomatik", cikti);
            Assert.Contains("] son ·", cikti);
        }

        [Fact]
        public void Reklam_kipi_sahnenin_karelerini_yazar_bilinmeyen_sahnede_yazmaz()
        {
            string k = Klasor();
            Baslat($"-reklam \"{k}\" -sahne kova -kare 1");
            int kare = Directory.GetFiles(Path.Combine(k, "kova"), "k_*.jpg").Length;
            // With -kare 1, the kova scene writes between 110 and 130 jpg frames.
            Assert.InRange(kare, 110, 130);
            Baslat($"-reklam \"{k}\" -sahne yok");
            // GetFiles throws on a missing folder, so an unknown scene still creates its folder
            // but leaves it empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(k, "yok")));
        }

        [Fact]
        public void Olcum_dort_saniyede_bir_gunluge_yazar()
        {
            Dunya.Kur();
            // No measurement line appears in the first 210 frames. By 246 frames one appears,
            // reading fps 60.0.
            Assert.DoesNotContain("KK ölçüm", Dunya.Gunluk(() => Dunya.Sur(3.5f)));
            Assert.Contains("KK ölçüm: fps 60.0", Dunya.Gunluk(() => Dunya.Sur(0.6f)));
        }

        [Fact]
        public void Sesler_her_klibi_bir_kez_tepesi_0_8_yapar_uc_kanalda_calar()
        {
            Dunya.Kur();
            Func<AudioClip>[] klipler = { Sesler.Vizilti, Sesler.Pof, Sesler.Sicrama, Sesler.Dokulme, Sesler.Catirti, Sesler.Fis, Sesler.Likirti, Sesler.Cinlama, Sesler.Tokat, Sesler.Vin };
            foreach (var f in klipler)
            {
                var c = f();
                // Each getter returns the same clip instance on repeat calls. Its peak absolute
                // sample is 0.8 to four decimals.
                Assert.Same(c, f());
                var veri = new float[c.samples];
                c.GetData(veri, 0);
                Assert.Equal(0.8f, veri.Max(Math.Abs), 4);
            }
            // Plays four clips into a pool of three channels.
            foreach (var f in klipler.Take(4)) Sesler.Cal(f());
            var kanallar = GameObject.Find("KK_Sesler").GetComponentsInChildren<AudioSource>();
            Assert.Equal(3, kanallar.Length);
            // The fourth sound takes the channel of the first.
            Assert.Equal(new[] { Sesler.Pof(), Sesler.Sicrama(), Sesler.Dokulme() }.ToHashSet(), kanallar.Select(k => k.clip).ToHashSet());
        }
    }
}
