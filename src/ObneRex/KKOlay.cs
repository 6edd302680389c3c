namespace ObneRex
{
    /// <summary>Canlı yayından gelen olay: hediye ("gift") ya da sohbet ("chat").</summary>
    public class KKOlay
    {
        public string Tur;
        public string HediyeAd;
        public int Adet;
        public int Jeton;
        public string Metin;
        public KKKisi Kisi;
    }

    /// <summary>Olayı gönderen izleyici.</summary>
    public class KKKisi
    {
        public string Id;
        public string Ad;
        public string Avatar;
    }
}
