/*
 * Keeps a WebSocket connection to the stream relay on a worker task and hands parsed gift and chat
 * events to the main thread. OnEnable starts Dongu with the address read from KKAyar at that
 * moment and a fresh cancellation token, and OnDisable cancels it. Dongu joins fragmented frames
 * into whole messages, and Coz turns each message into a KKOlay or drops it. The concurrent queue
 * carries the results across threads until Update raises Olay for each one, in arrival order.
 * Connection failures are logged once per outage and retried after a fixed delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Berber;
using UnityEngine;

namespace ObneRex
{
    /// <summary>
    /// Canlı yayın aktarıcısına WebSocket bağlantısı. Açıkken mesajları okur, her birini ana
    /// iş parçacığında (Update) bir KKOlay olarak yayar; aktarıcı yoksa birkaç saniyede bir yeniden dener.
    /// </summary>
    public class KKBaglanti : MonoBehaviour
    {
        /// <summary>
        /// This pause comes before every reconnect, including after the relay closes the connection
        /// cleanly.
        /// </summary>
        const int YENIDEN_MS = 3000;
        public event Action<KKOlay> Olay;
        /// <summary>
        /// The background task fills this queue and only Update drains it, so Olay handlers always
        /// run on Unity's main thread.
        /// </summary>
        readonly ConcurrentQueue<KKOlay> kuyruk = new ConcurrentQueue<KKOlay>();
        CancellationTokenSource iptal;

        void OnEnable()
        {
            iptal = new CancellationTokenSource();
            // The address and token are captured before Task.Run, so the worker never reads KKAyar
            // or the iptal field, which OnDisable sets to null.
            string adres = KKAyar.Adres;
            var t = iptal.Token;
            Task.Run(() => Dongu(adres, t));
        }

        void OnDisable()
        {
            // Cancelling aborts the socket, so the relay sees the game leave.
            iptal?.Cancel();
            // The source is not reused: enabling the component again builds a new one and starts a
            // new loop.
            iptal = null;
        }

        void Update()
        {
            while (kuyruk.TryDequeue(out var o)) Olay?.Invoke(o);
        }

        async Task Dongu(string adres, CancellationToken t)
        {
            // Records whether the current outage has already been logged. It is reset on each
            // successful connect, so the next outage logs exactly once.
            bool yazildi = false;
            while (!t.IsCancellationRequested)
            {
                using (var ws = new ClientWebSocket())
                {
                    try
                    {
                        await ws.ConnectAsync(new Uri(adres), t);
                        Debug.Log("KK canlı: bağlandı " + adres);
                        yazildi = false;
                        // A message longer than 8192 bytes arrives over several receives, and the
                        // pieces are joined in mesaj until EndOfMessage.
                        var tampon = new byte[8192];
                        var mesaj = new MemoryStream();
                        while (ws.State == WebSocketState.Open)
                        {
                            var r = await ws.ReceiveAsync(new ArraySegment<byte>(tampon), t);
                            // A close frame ends the inner loop. The socket is then disposed, and
                            // the outer loop retries after the delay.
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            mesaj.Write(tampon, 0, r.Count);
                            if (!r.EndOfMessage) continue;
                            var o = Coz(Encoding.UTF8.GetString(mesaj.ToArray()));
                            // Truncating the stream reuses it for the next message instead of
                            // allocating a new one.
                            mesaj.SetLength(0);
                            // Unparseable text, and events that are neither gift nor chat, are
                            // dropped here.
                            if (o != null) kuyruk.Enqueue(o);
                        }
                    }
                    catch (Exception e) when (!t.IsCancellationRequested)
                    {
                        // The filter routes exceptions raised during cancellation to the silent
                        // catch below, so disabling the component never logs a warning.
                        if (!yazildi) Debug.LogWarning("KK canlı: aktarıcıya bağlanılamadı " + adres + " (" + e.Message + "), yeniden denenecek");
                        yazildi = true;
                    }
                    catch (Exception) { }
                }
                // Cancellation during the wait is swallowed, and the while check then ends the
                // loop.
                try { await Task.Delay(YENIDEN_MS, t); } catch (OperationCanceledException) { }
            }
        }

        /// <summary>Aktarıcının mesajı → KKOlay; hediye ve sohbet dışındakilerde null.</summary>
        static KKOlay Coz(string metin)
        {
            Dictionary<string, object> kok;
            // Any exception while reading the JSON drops the message instead of stopping the loop.
            try { kok = KKJson.D(KKJson.Oku(metin)); }
            catch (Exception) { return null; }
            string tur = kok.TryGetValue("event", out var e) ? e as string : null;
            if ((tur != "gift" && tur != "chat") || !kok.TryGetValue("data", out var v) || !(v is Dictionary<string, object> d)) return null;
            // A field that is missing or not a string gives null.
            string S(string k) => d.TryGetValue(k, out var x) ? x as string : null;
            // Only double values count as numbers, so a missing or non-numeric field gives 0 and a
            // fraction is truncated: 2.9 gives 2.
            int I(string k) => d.TryGetValue(k, out var x) && x is double n ? (int)n : 0;
            return new KKOlay
            {
                Tur = tur, HediyeAd = S("giftName"), Adet = I("repeatCount"), Jeton = I("diamondCount"), Metin = S("comment"),
                Kisi = new KKKisi { Id = S("uniqueId"), Ad = S("nickname"), Avatar = S("profilePictureUrl") }
            };
        }
    }
}
