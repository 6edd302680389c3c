// Unity'nin yerine geçen kitaplık (stand-in for Unity's immediate-mode GUI): ekrana çizmez, her
// karede çizilen yazıları kaydeder. Düğme, başlatıcıdan `tikla <yazı>` gelince bir kare basılı döner.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        static readonly List<string> yazilar = new List<string>();
        /// <summary>Bu karede OnGUI'nin çizdiği yazılar, sırayla.</summary>
        public static IReadOnlyList<string> Yazilar => yazilar;
        internal static string tiklanan;
        /// <summary>Sonraki karede bu yazılı düğme basılmış sayılır.</summary>
        public static void Tikla(string yazi) => tiklanan = yazi;
        internal static void Sifirla() => yazilar.Clear();

        public static Color color { get; set; } = Color.white;
        public static void Label(Rect r, string yazi, GUIStyle stil) { if (!string.IsNullOrEmpty(yazi)) yazilar.Add(yazi); }
        public static void Box(Rect r, string yazi) { if (!string.IsNullOrEmpty(yazi)) yazilar.Add(yazi); }
        public static bool Button(Rect r, string yazi)
        {
            yazilar.Add(yazi);
            return yazi == tiklanan;
        }
        public static void DrawTexture(Rect r, Texture doku) { }
    }
}
