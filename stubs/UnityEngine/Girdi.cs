// Unity'nin yerine geçen kütüphane (stand-in): Input System aygıtları. Durumlarını ev sahibi
// (Sahne'nin girdi satırları ya da testler) ayarlar.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Devices are plain holders whose values the host sets; Tus makes keys on first use.
    /// </summary>
    public class ButtonControl { public bool isPressed { get; set; } }
    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        public Vector2 Deger { get; set; }
        public Vector2 ReadValue() => Deger;
    }

    public class Keyboard
    {
        /// <summary>
        /// Starts non-null, unlike the Input System, where current is null without such a device.
        /// </summary>
        public static Keyboard current { get; set; } = new Keyboard();
        readonly Dictionary<string, KeyControl> tuslar = new Dictionary<string, KeyControl>();
        /// <summary>Tuş adıyla: a, d, w, s, left, right, up, down, space.</summary>
        public KeyControl Tus(string ad) => tuslar.TryGetValue(ad, out var k) ? k : tuslar[ad] = new KeyControl();
        public KeyControl aKey => Tus("a");
        public KeyControl dKey => Tus("d");
        public KeyControl wKey => Tus("w");
        public KeyControl sKey => Tus("s");
        public KeyControl leftArrowKey => Tus("left");
        public KeyControl rightArrowKey => Tus("right");
        public KeyControl upArrowKey => Tus("up");
        public KeyControl downArrowKey => Tus("down");
        public KeyControl spaceKey => Tus("space");
    }

    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Touchscreen
    {
        public static Touchscreen current { get; set; } = new Touchscreen();
        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}
