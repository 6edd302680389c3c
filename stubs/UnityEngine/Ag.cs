// Unity'nin yerine geçen kitaplık (stand-in for UnityEngine.Networking): resim isteği gerçekten
// okunur ve çözülür, ama yalnız file:// ve bu makinenin (loopback) http:// adreslerinden; başka
// adresler çevrimdışıymış gibi bağlantı hatası verir.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> bitti;
        public bool isDone => bitti();
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient istemci = new HttpClient();
        internal readonly string Adres;
        Task<Texture2D> is_;
        internal Texture2D Doku;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        internal UnityWebRequest(string adres) { Adres = adres; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            is_ = Task.Run(Yukle);
            return new UnityWebRequestAsyncOperation { bitti = Bitti };
        }

        bool Bitti()
        {
            if (is_ == null || !is_.IsCompleted) return false;
            if (result != Result.InProgress) return true;
            // Every failure becomes ConnectionError here, including an HTTP error status (which
            // GetByteArrayAsync throws on) and an undecodable image. Unity reports ProtocolError
            // for HTTP error statuses. Also, result changes here only when isDone is polled.
            if (is_.IsFaulted) { result = Result.ConnectionError; error = is_.Exception.GetBaseException().Message; }
            else { Doku = is_.Result; result = Result.Success; }
            return true;
        }

        async Task<Texture2D> Yukle()
        {
            var u = new Uri(Adres);
            byte[] veri;
            if (u.IsFile) veri = File.ReadAllBytes(u.LocalPath);
            else if ((u.Scheme == "http" || u.Scheme == "https") && (u.IsLoopback || IPAddress.TryParse(u.Host, out var ip) && IPAddress.IsLoopback(ip)))
                veri = await istemci.GetByteArrayAsync(u);
            else throw new IOException("Cannot resolve destination host");
            var resim = ImageResult.FromMemory(veri, ColorComponents.RedGreenBlueAlpha);
            var d = new Texture2D(resim.Width, resim.Height);
            int satir = resim.Width * 4;
            // stb gives rows from the top, Unity keeps them from the bottom.
            for (int y = 0; y < resim.Height; y++) Buffer.BlockCopy(resim.Data, y * satir, d.Pikseller, (resim.Height - 1 - y) * satir, satir);
            return d;
        }

        /// <summary>
        /// This is empty, while Unity's Dispose frees the request.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string adres) => new UnityWebRequest(adres);
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest r) => r.Doku;
    }
}
