using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: InternalsVisibleTo("MeIsland.Tests")]

namespace Bismuth.Framework.Input
{
    /// <summary>
    /// Keyboard, mouse and pad states captured once per update by BismuthGame, so every reader in a
    /// frame sees the same state, and the state of the update before for edge tests.
    /// </summary>
    public class InputState
    {
        private static InputState _state = new InputState(default, default, default, default, default, default);
        private static InputState _previousState = _state;
        private static readonly List<Keys> _keysPressed = new List<Keys>();

        public KeyboardState KeyboardState { get; private set; }
        public MouseState MouseState { get; private set; }
        public GamePadState GamePadState1 { get; private set; }
        public GamePadState GamePadState2 { get; private set; }
        public GamePadState GamePadState3 { get; private set; }
        public GamePadState GamePadState4 { get; private set; }

        internal InputState(KeyboardState keyboardState, MouseState mouseState, GamePadState gamePadState1,
            GamePadState gamePadState2, GamePadState gamePadState3, GamePadState gamePadState4)
        {
            KeyboardState = keyboardState;
            MouseState = mouseState;
            GamePadState1 = gamePadState1;
            GamePadState2 = gamePadState2;
            GamePadState3 = gamePadState3;
            GamePadState4 = gamePadState4;
        }

        /// <summary>
        /// The state of the current update.
        /// </summary>
        public static InputState GetState()
        {
            return _state;
        }

        /// <summary>
        /// The state of the update before.
        /// </summary>
        public static InputState GetPreviousState()
        {
            return _previousState;
        }

        /// <summary>
        /// Reads the devices; called once at the start of each BismuthGame update.
        /// </summary>
        internal static void Update()
        {
            // A key pressed and released between two updates (a slow frame) still counts as down once.
            var keyboard = Keyboard.GetState();
            _keysPressed.AddRange(keyboard.GetPressedKeys());
            keyboard = new KeyboardState(_keysPressed.ToArray(), keyboard.CapsLock, keyboard.NumLock);
            _keysPressed.Clear();
            Update(new InputState(keyboard, Mouse.GetState(), GamePad.GetState(PlayerIndex.One),
                GamePad.GetState(PlayerIndex.Two), GamePad.GetState(PlayerIndex.Three), GamePad.GetState(PlayerIndex.Four)));
        }

        /// <summary>
        /// Records a key-down event of the window, for the next Update.
        /// </summary>
        internal static void KeyPressed(Keys key)
        {
            _keysPressed.Add(key);
        }

        internal static void Update(InputState state)
        {
            _previousState = _state;
            _state = state;
        }
    }
}
