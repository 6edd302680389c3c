// Unity'nin yerine geçen kitaplık (stand-in for the Unity Input System): klavye ve fare,
// durumlarını başlatıcı (stubs/Oynatici) yazılan satırlardan kurar. Dokunmatik ekran yok.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        /// <summary>
        /// Settable here so the driver can press and release keys; Unity's isPressed is read-only
        /// and follows the device.
        /// </summary>
        public bool isPressed { get; set; }
    }
    public class KeyControl : ButtonControl { }
    public class Vector2Control
    {
        internal Vector2 Deger;
        public Vector2 ReadValue() => Deger;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<string, KeyControl> tuslar = new Dictionary<string, KeyControl>();
        /// <summary>Tuş, adıyla: w a s d up down left right.</summary>
        public KeyControl Tus(string ad) { if (!tuslar.TryGetValue(ad, out var t)) tuslar[ad] = t = new KeyControl(); return t; }
        public KeyControl aKey => Tus("a");
        public KeyControl dKey => Tus("d");
        public KeyControl wKey => Tus("w");
        public KeyControl sKey => Tus("s");
        public KeyControl leftArrowKey => Tus("left");
        public KeyControl rightArrowKey => Tus("right");
        public KeyControl upArrowKey => Tus("up");
        public KeyControl downArrowKey => Tus("down");
        public void Birak() { foreach (var t in tuslar.Values) t.isPressed = false; }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        /// <summary>Bu karenin fare hareketi (piksel).</summary>
        public void Kaydir(Vector2 d) => delta.Deger = d;
        public void Birak() { leftButton.isPressed = false; delta.Deger = Vector2.zero; }
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }

    public class Touchscreen
    {
        /// <summary>
        /// Always null, so touch code never runs; Unity returns the touchscreen when one is
        /// present.
        /// </summary>
        public static Touchscreen current => null;
        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}
