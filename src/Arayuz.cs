/*
 * Draws the game's on-screen layer with Unity's immediate-mode GUI and turns live-stream events
 * into gift actions. Kur must run first. It registers Ornek and subscribes to the game's Afis and
 * Musteri events. It also adds a KKBaglanti whose events go to Isle, and it locks the clipper
 * until the start menu closes. Banners, customer lines, name tags, rising counts and chat lines
 * are kept as state with a start or end time. On each pass, OnGUI both draws them and drops the
 * expired ones. Avatar textures load once per address and are shared by tags and counts through
 * the avatarlar cache.
 */
using System.Collections;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;
using UnityEngine.Networking;

namespace Berber
{
    /// <summary>
    /// Arayüz: başlangıç menüsü, gösterge, afişler, müşterinin sözleri, ad etiketleri, uçan tel
    /// sayıları ve sohbet satırları. Unity'nin anlık GUI'siyle çizilir, sahne nesnesi istemez.
    /// Canlı bağlantının olaylarını da o işler.
    /// </summary>
    public class Arayuz : MonoBehaviour
    {
        /// <summary>
        /// Holds the last instance that ran Kur. OnDestroy clears it only while it still points at
        /// that instance, so a newer instance is left in place.
        /// </summary>
        public static Arayuz Ornek;

        /// <summary>Nesnenin üstünde, nesne yaşadıkça ve süresi bitene dek duran ad etiketi.</summary>
        public class Etiket
        {
            public Transform Hedef;
            public string Ad, Avatar;
            /// <summary>
            /// Yukseklik is a world-space upward offset above Hedef's position, and Bitis is an
            /// absolute Time.time deadline.
            /// </summary>
            public float Yukseklik, Bitis;
            /// <summary>Etiketi sn saniye sonra kaldırır; 0 ise hemen.</summary>
            public void Birak(float sn) => Bitis = Mathf.Min(Bitis, Time.time + sn);
            /// <summary>
            /// Unity's bool test on a destroyed Transform is false, so a tag ends as soon as its
            /// target is destroyed, before OnGUI reads the target's position.
            /// </summary>
            public bool Bitti => !Hedef || Time.time >= Bitis;
        }

        /// <summary>Kafadan yükselip sönen tel sayısı.</summary>
        struct Seriler { public Vector3 P; public string Metin, Avatar; public float Bas; }

        /// <summary>Müşterinin her olaydaki sözü.</summary>
        static readonly Dictionary<string, string> SOZ = new Dictionary<string, string>
        {
            { "esik1", "Abi biraz kısa olmadı mı?" }, { "esik2", "Yarısı gitti, annem tanımaz beni!" },
            { "esik3", "Dur abi, kafa parlamaya başladı!" }, { "parladi", "Ayna gibi oldum, kendimi görüyorum!" },
            { "sifirla", "Saçlarım geri geldi!" }, { "yumak", "Bu saç kimin abi?" },
            { "tonik", "Kafam yanıyor ama gürleşiyor!" }, { "su", "Hop, ıslandım!" },
            { "yumurta", "Yumurta mı attılar?!" }, { "kopuk", "Köpük gözüme kaçtı!" },
            { "kova", "Kovayla mı döktünüz?!" }, { "buyut", "O makine çok büyük abi!" },
            { "kucult", "Bu makine oyuncak mı?" }, { "yardimci", "Çırak da mı geldi?" },
            { "cila", "Kafama cila mı sürdün?" }, { "tokat", "Ensem! Ne yaptım ki?" },
        };
        /// <summary>
        /// These are the seconds a banner and a customer line stay shown, and the time a rising
        /// count takes to climb 80 pixels and fade out.
        /// </summary>
        const float AFIS_SURE = 3f, SOZ_SURE = 2.5f, SERI_SURE = 1.5f;
        const int SOHBET_SAYI = 5;

        Oyun oyun;
        bool menu = true;
        string afisBaslik, afisSatir, soz;
        bool afisVurgu;
        /// <summary>
        /// The -1 keeps the banner and the customer line hidden until their first event, because
        /// Time.time never drops below zero.
        /// </summary>
        float afisBitis = -1f, sozBitis = -1f;
        readonly List<Etiket> etiketler = new List<Etiket>();
        readonly List<Seriler> seriler = new List<Seriler>();
        readonly Queue<string> sohbet = new Queue<string>();
        readonly Dictionary<string, Texture2D> avatarlar = new Dictionary<string, Texture2D>();
        GUIStyle yazi, afis;

        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            // A new banner replaces the one on screen and restarts its timer; banners are not
            // queued.
            o.Afis += (b, s, v) => { afisBaslik = b; afisSatir = s; afisVurgu = v; afisBitis = Time.time + AFIS_SURE; };
            // An event kind missing from SOZ leaves the current line and its timer unchanged.
            o.Musteri += tur => { if (SOZ.TryGetValue(tur, out var s)) { soz = s; sozBitis = Time.time + SOZ_SURE; } };
            // The connection is a component on this same GameObject, and its events reach Isle
            // from its Update on the main thread.
            gameObject.AddComponent<KKBaglanti>().Olay += Isle;
            // The clipper takes no keys or drags while the start menu is open.
            Makine.GirisKapali = true;
        }

        void OnDestroy() { if (Ornek == this) Ornek = null; }

        /// <summary>Menüyü başlat düğmesi gibi kapatır.</summary>
        public void TestHazir() => Basla();

        /// <summary>Olayı canlı bağlantıdan gelmiş gibi işler.</summary>
        public void TestOlay(KKOlay o) => Isle(o);

        /// <summary>
        /// Closing the menu also frees the clipper input that Kur locked. From the next pass, OnGUI
        /// draws the HUD instead of the menu.
        /// </summary>
        void Basla()
        {
            menu = false;
            Makine.GirisKapali = false;
        }

        void Isle(KKOlay o)
        {
            if (o.Tur == "chat")
            {
                // A missing sender concatenates as empty, so the line then starts with ": ".
                sohbet.Enqueue(o.Kisi?.Ad + ": " + o.Metin);
                while (sohbet.Count > SOHBET_SAYI) sohbet.Dequeue();
                return;
            }
            // Events of any other kind, and gifts that arrive while no HediyeEylem exists, are
            // dropped rather than held back.
            if (o.Tur != "gift" || !HediyeEylem.Ornek) return;
            // A gift with no action in the settings does nothing.
            string aksiyon = KKAyar.Aksiyon(o.HediyeAd);
            if (aksiyon == null) return;
            // The sender's name and avatar are passed as null when the relay sent no sender.
            HediyeEylem.Ornek.Uygula(aksiyon, o.Adet, o.Kisi?.Ad, o.Kisi?.Avatar, HediyeEylem.JetonBul(o.HediyeAd, o.Jeton));
        }

        public Etiket EtiketEkle(Transform hedef, string ad, string avatar, float yukseklik, float sure)
        {
            // The returned tag lets the caller end it early with Birak; otherwise OnGUI drops it
            // once Time.time reaches Bitis.
            var e = new Etiket { Hedef = hedef, Ad = ad, Avatar = avatar, Yukseklik = yukseklik, Bitis = Time.time + sure };
            etiketler.Add(e);
            AvatarIste(avatar);
            return e;
        }

        /// <summary>p'den yükselen "+N" (eklenen) ya da "−N" (kesilen) tel, gönderenin adıyla; tel 0 ise yalnız ad.</summary>
        public void Seri(Vector3 p, string ad, string avatar, int tel)
        {
            // A tel of 3 gives "+3", and -2 gives "−2" with a typographic minus rather than a
            // hyphen. A tel of 0 gives an empty count, so Trim leaves only the name.
            string sayi = tel > 0 ? "+" + tel : tel < 0 ? "−" + -tel : "";
            // P is a fixed world point captured now, so the count rises from where the event
            // happened even if the head moves.
            seriler.Add(new Seriler { P = p, Metin = (sayi + " " + ad).Trim(), Avatar = avatar, Bas = Time.time });
            AvatarIste(avatar);
        }

        void AvatarIste(string adres)
        {
            // Each address is loaded once; a null entry marks a load under way or failed.
            if (string.IsNullOrEmpty(adres) || avatarlar.ContainsKey(adres)) return;
            avatarlar[adres] = null;
            // The load runs as a coroutine of this component, so it stops if this object is
            // destroyed or deactivated.
            StartCoroutine(AvatarYukle(adres));
        }

        IEnumerator AvatarYukle(string adres)
        {
            // The using block disposes the request only after the texture has been placed in the
            // cache.
            using (var istek = UnityWebRequestTexture.GetTexture(adres))
            {
                yield return istek.SendWebRequest();
                // On failure the entry stays null, so Yaz draws that name without a picture and
                // AvatarIste never asks for that address again.
                if (istek.result == UnityWebRequest.Result.Success) avatarlar[adres] = DownloadHandlerTexture.GetContent(istek);
                else Debug.LogWarning("KK: avatar yüklenemedi " + adres + " (" + istek.error + ")");
            }
        }

        void OnGUI()
        {
            // The styles are built on the first GUI pass and reused on every later pass.
            if (yazi == null)
            {
                yazi = new GUIStyle { fontSize = 24 };
                afis = new GUIStyle { fontSize = 64, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            }
            float w = Screen.width, h = Screen.height;
            if (menu)
            {
                GUI.Box(new Rect(w * 0.25f, h * 0.08f, w * 0.5f, h * 0.84f), "BERBER · canlı yayında kafayı kazı");
                float y = h * 0.16f;
                // Each configured gift is listed with its action's display name, or the raw action
                // key when EylemAdi gives null. Rows step down 34 px from 16% of the screen
                // height.
                foreach (var (hediye, aksiyon) in KKAyar.Hediyeler)
                {
                    GUI.Label(new Rect(w * 0.3f, y, w * 0.4f, 32f), hediye + " → " + (HediyeEylem.EylemAdi(aksiyon) ?? aksiyon), yazi);
                    y += 34f;
                }
                if (GUI.Button(new Rect(w * 0.42f, h * 0.8f, w * 0.16f, 64f), "BAŞLA")) Basla();
                // Returning here skips the HUD, tags and counts, and it also leaves expired tags
                // and counts unpruned until the game starts.
                return;
            }

            GUI.Label(new Rect(20f, 20f, 600f, 32f), "KALAN SAÇ " + oyun.Kalan, yazi);
            if (oyun.Yedek > 0) GUI.Label(new Rect(20f, 56f, 600f, 32f), "YEDEK SAÇ " + oyun.Yedek, yazi);
            GUI.Label(new Rect(20f, 92f, 600f, 32f), "PARLAYAN KAFA " + oyun.ParlayanKafa, yazi);
            // KesilenOran is a fraction, so 0.426 is shown as %43.
            GUI.Label(new Rect(20f, 128f, 600f, 32f), "KESİLEN %" + Mathf.RoundToInt(oyun.KesilenOran * 100f), yazi);
            // Without a HediyeEylem the tuple falls back to no effect. The remaining seconds round
            // up, so 0.2 shows as 1 sn.
            var (etki, kalan) = HediyeEylem.Ornek ? HediyeEylem.Ornek.AktifEtki : (null, 0f);
            if (etki != null) GUI.Label(new Rect(20f, 164f, 600f, 32f), etki + " " + Mathf.CeilToInt(kalan) + " sn", yazi);
            // A negative value means no celebration is running. Otherwise the fraction times
            // KutlamaSuresi, rounded up, gives the seconds left: 0.25 of 10 gives 3.
            if (oyun.KutlamaKalanOran >= 0f)
                GUI.Label(new Rect(w * 0.5f - 300f, h - 80f, 600f, 40f), "KUTLAMA " + Mathf.CeilToInt(oyun.KutlamaKalanOran * Oyun.KutlamaSuresi) + " sn", yazi);

            if (Time.time < afisBitis)
            {
                // GUI.color tints every later GUI call, so it is reset to white right after the
                // banner.
                GUI.color = afisVurgu ? new Color(1f, 0.85f, 0.2f) : Color.white;
                GUI.Label(new Rect(0f, h * 0.2f, w, 90f), afisBaslik, afis);
                GUI.Label(new Rect(0f, h * 0.2f + 90f, w, 40f), afisSatir, yazi);
                GUI.color = Color.white;
            }
            if (Time.time < sozBitis) GUI.Label(new Rect(w * 0.6f, h * 0.3f, w * 0.35f, 40f), "Müşteri: " + soz, yazi);

            // Pruning runs before drawing, so a tag whose target was destroyed is gone before Yaz
            // reads Hedef.position.
            etiketler.RemoveAll(e => e.Bitti);
            foreach (var e in etiketler) Yaz(e.Hedef.position + Vector3.up * e.Yukseklik, e.Ad, e.Avatar, 0f);
            seriler.RemoveAll(s => Time.time - s.Bas >= SERI_SURE);
            foreach (var s in seriler)
            {
                // t runs from 0 to 1 over SERI_SURE. At 0.75 s, t is 0.5, so the count is half
                // transparent and 40 px above its point.
                float t = (Time.time - s.Bas) / SERI_SURE;
                GUI.color = new Color(1f, 1f, 1f, 1f - t);
                Yaz(s.P, s.Metin, s.Avatar, t * 80f);
                GUI.color = Color.white;
            }
            // Chat is laid out upward from the bottom with a 40 px pitch. With 5 lines on a 1080
            // px screen, the rows fall at 840 through 1000, leaving a 40 px margin.
            float sy = h - 40f * (sohbet.Count + 1);
            foreach (var m in sohbet) { GUI.Label(new Rect(20f, sy, w * 0.4f, 32f), m, yazi); sy += 40f; }
        }

        /// <summary>Dünya noktasının ekrandaki yerine (yukari piksel yukarıda) yazı ve avatar.</summary>
        void Yaz(Vector3 p, string metin, string avatar, float yukari)
        {
            // Without a camera, no world-anchored tag or count is drawn.
            if (!oyun.Kamera) return;
            Vector3 e = oyun.Kamera.WorldToScreenPoint(p);
            // A point behind the camera would project mirrored onto the screen, so it is skipped.
            if (e.z <= 0f) return;
            // GUI rows run from the top, screen points from the bottom.
            float x = e.x, y = Screen.height - e.y - yukari;
            // The avatar is a 32 px square from x-44 to x-12, left of the text, which starts at
            // x-8. The truthiness test also skips null placeholders while a load is pending.
            if (!string.IsNullOrEmpty(avatar) && avatarlar.TryGetValue(avatar, out var d) && d)
                GUI.DrawTexture(new Rect(x - 44f, y - 16f, 32f, 32f), d);
            GUI.Label(new Rect(x - 8f, y - 16f, 400f, 32f), metin, yazi);
        }
    }
}
