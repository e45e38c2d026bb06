/*
 * Binds one game action to keys, mouse buttons and the buttons of up to four gamepads, or, in
 * network mode, to a boolean pushed from a remote message. IsPressed checks whether any bound
 * input is down now, and IsPressedOnce is true only when an input goes from up to down. Local
 * input compares the current and previous InputState snapshots. Network input keeps its own
 * previous value and a latch that UpdateNetworkState sets. Until ResetNetworkState runs, the latch
 * stays set and the previous value is not advanced.
 */
using System;
using System.Xml.Serialization;

using Bismuth.Framework.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeIsland.Input
{
    public class ActionInput
    {
        /// <summary>
        /// Each binding array may be null, which leaves that device out of the check.
        /// </summary>
        public Keys[] Keyboard { get; set; }
        public MouseButtons[] Mouse { get; set; }
        public Buttons[] GamePad1 { get; set; }
        public Buttons[] GamePad2 { get; set; }
        public Buttons[] GamePad3 { get; set; }
        public Buttons[] GamePad4 { get; set; }

        /// <summary>
        /// Set only by the bool constructor. When true, IsPressed and IsPressedOnce ignore all
        /// bindings.
        /// </summary>
        private bool _isNetwork;

        private bool _networkState;
        private bool _previousNetworkState;

        private bool _networkWasPressedOnce;

        public ActionInput()
        {

        }

        public ActionInput(params Keys[] keyboard)
        {
            Keyboard = keyboard;
        }

        public ActionInput(params MouseButtons[] mouse)
        {
            Mouse = mouse;
        }

        public ActionInput(bool isNetwork)
        {
            _isNetwork = isNetwork;
        }

        public void UpdateNetworkState(bool state)
        {
            _networkState = state;

            // Several updates between resets keep the latch set even if the state drops again. For
            // example, true then false before a reset still reports pressed once.
            if (_networkState && !_previousNetworkState)
            {
                _networkWasPressedOnce = true;
            }
        }

        public void ResetNetworkState()
        {
            // Making the current value the previous one means a state that is still true on the
            // next update does not fire again.
            _previousNetworkState = _networkState;
            _networkWasPressedOnce = false;
        }

        public Buttons[] GetGamePad(PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    return GamePad1;
                case PlayerIndex.Two:
                    return GamePad2;
                case PlayerIndex.Three:
                    return GamePad3;
                case PlayerIndex.Four:
                    return GamePad4;
                default:
                    throw new Exception("Unexpected player index.");
            }
        }

        public void SetGamePad(PlayerIndex playerIndex, Buttons[] buttons)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    GamePad1 = buttons;
                    break;
                case PlayerIndex.Two:
                    GamePad2 = buttons;
                    break;
                case PlayerIndex.Three:
                    GamePad3 = buttons;
                    break;
                case PlayerIndex.Four:
                    GamePad4 = buttons;
                    break;
                default:
                    throw new Exception("Unexpected player index.");
            }
        }

        [XmlIgnore]
        public bool IsPressed
        {
            get { return _isNetwork ? _networkState : IsAnyPressed(InputState.GetState()); }
        }

        [XmlIgnore]
        public bool IsPressedOnce
        {
            get
            {
                if (_isNetwork)
                    return _networkWasPressedOnce;
                // A press held across both snapshots gives false, and one that is newly down gives
                // true.
                return IsAnyPressed(InputState.GetState()) && !IsAnyPressed(InputState.GetPreviousState());
            }
        }

        private bool IsAnyPressed(InputState inputState)
        {
            // Checks stop at the first device with a held input: keyboard, then gamepads one to
            // four, then mouse.
            if (Keyboard != null && IsAnyDown(inputState, Keyboard))
                return true;
            if (GamePad1 != null && IsAnyDown(inputState.GamePadState1, GamePad1))
                return true;
            if (GamePad2 != null && IsAnyDown(inputState.GamePadState2, GamePad2))
                return true;
            if (GamePad3 != null && IsAnyDown(inputState.GamePadState3, GamePad3))
                return true;
            if (GamePad4 != null && IsAnyDown(inputState.GamePadState4, GamePad4))
                return true;

            if (Mouse != null && IsAnyDown(inputState, Mouse))
                return true;

            return false;
        }

        private bool IsAnyDown(InputState inputState, Keys[] keyboard)
        {
            for (int i = 0; i < keyboard.Length; i++)
            {
                if (inputState.KeyboardState.IsKeyDown(keyboard[i]))
                    return true;
            }
            return false;
        }

        private bool IsAnyDown(InputState inputState, MouseButtons[] mouse)
        {
            var game = MainGame.Instance;
            var mouseState = inputState.MouseState;
            // Mouse buttons count only while the game is active and the cursor lies inside the
            // display viewport's bounds.
            if (game.IsActive && game.ResolutionManager.DisplayViewport.Bounds.Contains(new Point(mouseState.X, mouseState.Y)))
            {
                for (int i = 0; i < mouse.Length; i++)
                {
                    if (inputState.MouseState.IsButtonPressed(mouse[i]))
                        return true;
                }
            }
            return false;
        }

        private bool IsAnyDown(GamePadState gamePadState, Buttons[] gamePad)
        {
            for (int i = 0; i < gamePad.Length; i++)
            {
                if (gamePadState.IsButtonDown(gamePad[i]))
                    return true;
            }
            return false;
        }
    }
}
