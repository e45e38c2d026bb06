using Microsoft.Xna.Framework.Input;

namespace Bismuth.Framework.Input
{
    public static class KeyboardStateExtensions
    {
        /// <summary>
        /// True when the key is down in this state and was up in the previous update.
        /// </summary>
        public static bool IsKeyPressedOnce(this KeyboardState keyboardState, Keys key)
        {
            return keyboardState.IsKeyDown(key) && InputState.GetPreviousState().KeyboardState.IsKeyUp(key);
        }
    }
}
