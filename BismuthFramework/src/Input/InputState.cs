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
            Update(new InputState(Keyboard.GetState(), Mouse.GetState(), GamePad.GetState(PlayerIndex.One),
                GamePad.GetState(PlayerIndex.Two), GamePad.GetState(PlayerIndex.Three), GamePad.GetState(PlayerIndex.Four)));
        }

        internal static void Update(InputState state)
        {
            _previousState = _state;
            _state = state;
        }
    }
}
