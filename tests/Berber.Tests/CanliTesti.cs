/*
 * Tests the live-stream side: the KKJson reader, the KKAyar gift and action table, and the link to
 * the relay. For the link, a real local WebSocket server accepts the game's connection and sends
 * it one gift and one chat message. The test then steps frames until both reach the game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Berber;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Berber.Tests
{
    /// <summary>Canlı yayın: KKJson, ayarlar (KKAyar) ve aktarıcı bağlantısı (KKBaglanti).</summary>
    public class CanliTesti
    {
        [Fact]
        public void KKJson_nesne_dizi_metin_sayi_ve_sabitleri_okur()
        {
            var kultur = CultureInfo.CurrentCulture;
            // tr-TR uses a comma as its decimal separator, so any number parsing that followed the
            // current culture would misread 1.5. The finally block restores the previous culture.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                var d = KKJson.D(KKJson.Oku(" {\"a\": [1.5, -2e3, true, false, null], \"b\": \"x\\\"y\\\\z\\n\\u00e7\", \"c\": {}, \"d\": []} sonra"));
                var a = KKJson.L(d["a"]);
                Assert.Equal(1.5f, KKJson.F(a[0]));
                Assert.Equal(-2000f, KKJson.F(a[1]));
                // true, false and null come back as the list items true, false and null.
                Assert.Equal(new object[] { true, false, null }, a.GetRange(2, 3));
                Assert.Equal("x\"y\\z\nç", d["b"]);
                Assert.Empty(KKJson.D(d["c"]));
                Assert.Empty(KKJson.L(d["d"]));
            }
            finally { CultureInfo.CurrentCulture = kultur; }
        }

        [Fact]
        public void KKAyar_tabloyu_anlasilan_adla_okur_carpani_olmayan_1_sayilir()
        {
            KKAyar.Yukle(Dunya.Ayar("{\"adres\": \"ws://127.0.0.1:1/\", \"hediyeler\": {\"Hand Hearts\": \"Tonik\"}, \"eylemler\": {\"Tonik\": {\"guc\": 2.5, \"sure\": 0.5}}}"));
            // The lookup matches "Hand Hearts" even when case differs and underscores or hyphens
            // stand in for the space.
            Assert.Equal("Tonik", KKAyar.Aksiyon("hand_hearts"));
            Assert.Equal("Tonik", KKAyar.Aksiyon("Hand-Hearts"));
            Assert.Null(KKAyar.Aksiyon("Rose"));
            Assert.Equal(2.5f, KKAyar.Guc("Tonik"));
            Assert.Equal(0.5f, KKAyar.Sure("Tonik"));
            // An action with no eylemler entry, or a null name, gets a multiplier and duration of
            // 1.
            Assert.Equal(1f, KKAyar.Guc("Su"));
            Assert.Equal(1f, KKAyar.Sure(null));
            Assert.Equal("ws://127.0.0.1:1/", KKAyar.Adres);
            // The shipped file maps every gift that the game's own flows send.
            KKAyar.Yukle(System.IO.Path.Combine(Application.streamingAssetsPath, KKAyar.DOSYA));
            Assert.Equal(13, new List<(string, string)>(KKAyar.Hediyeler).Count);
            Assert.Null(KKAyar.Aksiyon("Sifirla"));
        }

        [Fact]
        public async Task Aktaricidan_gelen_hediye_ve_sohbet_oyuna_ulasir()
        {
            // Listening on port 0 lets the system choose a free port. The port is read and
            // released so HttpListener can take it.
            var gecici = new TcpListener(IPAddress.Loopback, 0);
            gecici.Start();
            int kapi = ((IPEndPoint)gecici.LocalEndpoint).Port;
            gecici.Stop();
            var dinleyici = new HttpListener();
            dinleyici.Prefixes.Add($"http://127.0.0.1:{kapi}/");
            dinleyici.Start();
            // Accepts the first incoming request as a WebSocket. The task completes only once the
            // game has connected.
            var baglandi = Task.Run(async () => (await (await dinleyici.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket);
            try
            {
                // The game takes its relay address from this settings text, and Lion is mapped to
                // WinEkle.
                var oyun = Dunya.Kur(ayar: Dunya.Ayar($"{{\"adres\": \"ws://127.0.0.1:{kapi}/\", \"hediyeler\": {{\"Lion\": \"WinEkle\"}}}}"));
                // Fails if no connection arrives within five seconds.
                Assert.Same(baglandi, await Task.WhenAny(baglandi, Task.Delay(5000)));
                var ws = await baglandi;
                foreach (var m in new[]
                {
                    "{\"event\":\"gift\",\"data\":{\"giftName\":\"Lion\",\"repeatCount\":2,\"diamondCount\":29999,\"uniqueId\":\"ali\",\"nickname\":\"Ali\",\"profilePictureUrl\":\"\"}}",
                    "{\"event\":\"chat\",\"data\":{\"comment\":\"merhaba\",\"uniqueId\":\"veli\",\"nickname\":\"Veli\",\"profilePictureUrl\":\"\"}}",
                })
                    await ws.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, CancellationToken.None);
                bool geldi = false;
                // Steps frames with 10 ms sleeps between them, for up to about 3 s, until both the
                // gift's effect and the chat line show.
                for (int i = 0; i < 300 && !geldi; i++)
                {
                    Motor.Kare();
                    geldi = oyun.ParlayanKafa > 0 && ((IList<string>)GUI.Yazilar).Contains("Veli: merhaba");
                    if (!geldi) Thread.Sleep(10);
                }
                Assert.True(geldi);
                // repeatCount 2 must apply WinEkle exactly twice; diamondCount does not scale the
                // result.
                Assert.Equal(2 * HediyeEylem.WIN_EKLE, oyun.ParlayanKafa);
            }
            finally { dinleyici.Stop(); }
        }
    }
}
