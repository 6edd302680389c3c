// Canlı yayın aktarıcısının yerine geçen program (stand-in for the live-stream event relay):
// canlı yayın platformu burada yok. Bu küçük WebSocket sunucusu yalnız bu makinede (loopback)
// dinler ve standart girdiye yazılan her satırı bağlı her oyuna bir mesaj olarak yollar:
//   gift <adet> <jeton> <kişi> <hediye adı…>   → {"event":"gift","data":{giftName, repeatCount, diamondCount, uniqueId, nickname, profilePictureUrl}}
//   chat <kişi> <metin…>                       → {"event":"chat","data":{comment, uniqueId, nickname, profilePictureUrl}}
// Kapı (port) ilk argümandır; verilmezse ayar dosyasındaki (kk_ayar.json) adresin kapısı.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

int kapi = args.Length > 0 ? int.Parse(args[0]) : AyarKapisi();
var dinleyici = new HttpListener();
dinleyici.Prefixes.Add($"http://127.0.0.1:{kapi}/");
dinleyici.Start();
var oyunlar = new List<WebSocket>();
Console.WriteLine($"Aktarıcı ws://127.0.0.1:{kapi}/ dinliyor. Satırlar: gift <adet> <jeton> <kişi> <hediye adı> | chat <kişi> <metin>");

_ = Task.Run(async () =>
{
    while (true)
    {
        var baglam = await dinleyici.GetContextAsync();
        if (!baglam.Request.IsWebSocketRequest) { baglam.Response.StatusCode = 400; baglam.Response.Close(); continue; }
        var ws = (await baglam.AcceptWebSocketAsync(null)).WebSocket;
        lock (oyunlar) oyunlar.Add(ws);
        Console.WriteLine("Oyun bağlandı");
        _ = Task.Run(async () =>
        {
            // Reads until the game leaves, so a closed socket is dropped.
            var tampon = new byte[1024];
            try { while (ws.State == WebSocketState.Open && (await ws.ReceiveAsync(tampon, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { } }
            catch (WebSocketException) { }
            lock (oyunlar) oyunlar.Remove(ws);
            Console.WriteLine("Oyun ayrıldı");
        });
    }
});

string satir;
while ((satir = Console.ReadLine()) != null)
{
    string mesaj = Mesaj(satir);
    if (mesaj == null) { if (satir.Trim().Length > 0) Console.Error.WriteLine("Anlaşılmadı: " + satir); continue; }
    WebSocket[] alicilar;
    lock (oyunlar) alicilar = oyunlar.ToArray();
    foreach (var ws in alicilar)
        try { await ws.SendAsync(Encoding.UTF8.GetBytes(mesaj), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { }
    Console.WriteLine($"{alicilar.Length} oyuna: {mesaj}");
}

static string Mesaj(string satir)
{
    var p = satir.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (p.Length >= 5 && p[0] == "gift" && int.TryParse(p[1], out int adet) && int.TryParse(p[2], out int jeton))
        return JsonSerializer.Serialize(new
        {
            @event = "gift",
            data = new { giftName = string.Join(" ", p.Skip(4)), repeatCount = adet, diamondCount = jeton, uniqueId = p[3], nickname = p[3], profilePictureUrl = "" }
        });
    if (p.Length >= 3 && p[0] == "chat")
        return JsonSerializer.Serialize(new
        {
            @event = "chat",
            data = new { comment = string.Join(" ", p.Skip(2)), uniqueId = p[1], nickname = p[1], profilePictureUrl = "" }
        });
    return null;
}

static int AyarKapisi()
{
    string yol = Path.Combine(AppContext.BaseDirectory, "kk_ayar.json");
    if (!File.Exists(yol)) return 21213;
    using var belge = JsonDocument.Parse(File.ReadAllText(yol));
    return belge.RootElement.TryGetProperty("adres", out var a) ? new Uri(a.GetString()).Port : 21213;
}
