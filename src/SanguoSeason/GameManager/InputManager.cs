using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Pointer state of one frame, with the mouse as the finger: a tap is a left press and release
    /// in place, a drag moves the pointer with the button held, Escape is the back key. Positions
    /// are in the screens' layout coordinates, the window's pixels divided by Scale.
    /// </summary>
    public static class InputManager
    {
        /// <summary>
        /// Farther than this from where the press began (in layout pixels) the press is a drag, not a tap.
        /// </summary>
        const int TapTolerance = 10;

        static MouseState lastMouse;
        static KeyboardState lastKeyboard;
        static int lastX, lastY, downX, downY;
        static bool dragging;

        /// <summary>
        /// A tap ended this frame; set to false by whoever takes it.
        /// </summary>
        public static bool IsPressed { get; set; }

        public static bool IsDown { get; private set; }

        /// <summary>
        /// The pointer is dragged and moved this frame by PoXMove, PoYMove.
        /// </summary>
        public static bool IsMoved { get; private set; }

        public static bool IsBackPressed { get; private set; }

        public static int PoX { get; set; }

        public static int PoY { get; set; }

        public static int PoXMove { get; private set; }

        public static int PoYMove { get; private set; }

        public static Vector2 Position
        {
            get { return new Vector2(PoX, PoY); }
        }

        /// <summary>
        /// Window pixels per layout pixel.
        /// </summary>
        public static Vector2 Scale { get; set; } = Vector2.One;

        /// <summary>
        /// Stretch of the full-width backgrounds.
        /// </summary>
        public static Vector2 ScaleDraw { get; set; } = Vector2.One;

        public static Vector2 RealScale { get; set; } = Vector2.One;

        public static int SWidth { get; set; } = 800;

        public static int SHeight { get; set; } = 480;

        public static void Update(float elapsed)
        {
            Update(Mouse.GetState(), Keyboard.GetState());
        }

        internal static void Update(MouseState mouse, KeyboardState keyboard)
        {
            int x = (int)(mouse.X / Scale.X);
            int y = (int)(mouse.Y / Scale.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed;
            bool wasDown = lastMouse.LeftButton == ButtonState.Pressed;

            if (down && !wasDown)
            {
                downX = x;
                downY = y;
                dragging = false;
            }
            if (down && (Math.Abs(x - downX) > TapTolerance || Math.Abs(y - downY) > TapTolerance))
            {
                dragging = true;
            }
            PoXMove = down && wasDown ? x - lastX : 0;
            PoYMove = down && wasDown ? y - lastY : 0;
            IsMoved = dragging && down && (PoXMove != 0 || PoYMove != 0);
            IsPressed = !down && wasDown && !dragging;
            IsDown = down;
            PoX = lastX = x;
            PoY = lastY = y;

            IsBackPressed = keyboard.IsKeyDown(Keys.Escape) && !lastKeyboard.IsKeyDown(Keys.Escape);

            lastMouse = mouse;
            lastKeyboard = keyboard;
        }
    }
}
