using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Bismuth.Framework.Input
{
    public static class MouseStateExtensions
    {
        public static bool IsButtonPressed(this MouseState mouseState, MouseButtons button)
        {
            return GetButton(mouseState, button) == ButtonState.Pressed;
        }

        /// <summary>
        /// True when the button is pressed in this state and was released in the previous update.
        /// </summary>
        public static bool IsButtonPressedOnce(this MouseState mouseState, MouseButtons button)
        {
            return IsButtonPressed(mouseState, button) && !IsButtonPressed(InputState.GetPreviousState().MouseState, button);
        }

        /// <summary>
        /// The pointer position in window pixels.
        /// </summary>
        public static Vector2 GetPosition(this MouseState mouseState)
        {
            return new Vector2(mouseState.X, mouseState.Y);
        }

        private static ButtonState GetButton(MouseState mouseState, MouseButtons button)
        {
            return button == MouseButtons.Left ? mouseState.LeftButton : mouseState.RightButton;
        }
    }
}
