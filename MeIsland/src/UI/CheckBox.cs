/*
 * Flips IsChecked when the element is hovered and clicked with either mouse button, and shows its
 * check mark only while checked.
 */
using Bismuth.Framework.Input;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace MeIsland.UI
{
    public class CheckBox : UIElement
    {
        private Sprite _checkMark;
        public bool IsChecked { get; set; }

        public override void Initialize()
        {
            // Must run before Update, which uses the first Sprite found under this node.
            _checkMark = NodeTree.Find<Sprite>(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var inputState = InputState.GetState();
            var mouseState = inputState.MouseState;
            if (IsMouseOver)
            {
                if (mouseState.IsButtonPressedOnce(MouseButtons.Left) || mouseState.IsButtonPressedOnce(MouseButtons.Right))
                {
                    IsChecked = !IsChecked;
                }
            }

            // Synced every frame, so setting IsChecked in code also updates the mark.
            _checkMark.IsVisible = IsChecked;
        }
    }
}
