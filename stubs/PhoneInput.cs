// Stand-in for the phone's touch screen and hardware Back key, which a Linux desktop lacks.
// The left mouse button is one finger: its press, move and release are handed each frame to
// MonoGame's touch panel, whose own gesture recognition makes the drags and double taps.
// The Escape key is the Back key: while it is down, the Back button of a virtual SDL game
// controller is held, and GamePad.GetState(PlayerIndex.One) reads it.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace P9_1
{
    public class PhoneInput : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)]
        static extern uint SDL_GetMouseState(out int x, out int y);
        [DllImport(Sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        IntPtr backPad;
        bool fingerDown;
        Vector2 fingerPosition;

        public PhoneInput(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            backPad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            int x, y;
            bool down = (SDL_GetMouseState(out x, out y) & 1) != 0;
            Vector2 position = new Vector2(x, y);
            if (down && !fingerDown)
                Touch(1, TouchLocationState.Pressed, position);
            else if (down && position != fingerPosition)
                Touch(1, TouchLocationState.Moved, position);
            else if (!down && fingerDown)
                Touch(1, TouchLocationState.Released, fingerPosition);
            fingerDown = down;
            fingerPosition = position;

            bool back = Keyboard.GetState().IsKeyDown(Keys.Escape);
            SDL_JoystickSetVirtualButton(backPad, 4, (byte)(back ? 1 : 0));
            base.Update(gameTime);
        }

        /// <summary>
        /// Hands one finger's press, move or release to the framework's touch panel.
        /// </summary>
        public static void Touch(int id, TouchLocationState state, Vector2 position)
        {
            addEvent.Invoke(null, new object[] { id, state, position });
        }
    }
}
