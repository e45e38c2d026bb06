/*
 * Clickable UI element that raises one-frame click and hover-change flags and tints the first
 * sprite found under it. Update must run once per frame, and each flag holds only until the next
 * Update. The hover test uses the sprite's own bounds while Bounds is left all zeros, and the
 * element's Bounds otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Bismuth.Framework.Input;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Common;

namespace MeIsland.UI
{
    public class Button : UIElement
    {
        private Sprite _sprite;

        public bool IsClicked { get; private set; }
        public bool IsLeftClicked { get; private set; }
        public bool IsRightClicked { get; private set; }
        public bool DidMouseEnter { get; private set; }
        public bool DidMouseLeave { get; private set; }
        private bool _previousIsMouseOver;

        public override void Initialize()
        {
            // Does not call base. Both the tint and the sprite-bounds hover test use the sprite
            // found here.
            _sprite = NodeTree.Find<Sprite>(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var mouseState = InputState.GetState().MouseState;

            if (_sprite != null)
            {
                // An enabled button is white when hovered or selected and dark red otherwise. A
                // disabled one is black at 20% opacity.
                _sprite.Color = IsEnabled ? (IsMouseOver || IsSelected) ? Color.White : Color.DarkRed : Color.Black * 0.2f;
            }

            // Cleared every frame, so each click is reported for one frame only.
            IsClicked = false;
            IsLeftClicked = false;
            IsRightClicked = false;

            if (IsEnabled && IsMouseOver)
            {
                // Left is checked first, so if both buttons are newly pressed in the same frame it
                // counts as a left click.
                if (mouseState.IsButtonPressedOnce(MouseButtons.Left))
                {
                    IsClicked = IsLeftClicked = true;
                }
                else if (mouseState.IsButtonPressedOnce(MouseButtons.Right))
                {
                    IsClicked = IsRightClicked = true;
                }
            }

            // Comparing against last frame's hover makes these true only on the frame hover
            // changes. Disabled buttons report neither.
            DidMouseEnter = IsEnabled && IsMouseOver && !_previousIsMouseOver;
            DidMouseLeave = IsEnabled && !IsMouseOver && _previousIsMouseOver;
            _previousIsMouseOver = IsMouseOver;
        }

        protected override bool ComputeIsMouseOver()
        {
            // Falls back to the element's Bounds when there is no sprite or when Bounds has any
            // non-zero corner.
            if (_sprite == null || Bounds.Min != Vector2.Zero || Bounds.Max != Vector2.Zero)
                return base.ComputeIsMouseOver();

            var mouseState = Mouse.GetState();

            var position = MouseHelper.GetPosition(mouseState, MainGame.Instance.ResolutionManager);
            // Inverting the sprite's world matrix moves the mouse point into the sprite's local
            // space, which is where GetBounds is compared.
            position = Vector2.Transform(position, Matrix.Invert(_sprite.Transform.WorldMatrix));

            return _sprite.GetBounds().Contains(position);
        }

        /// <summary>
        /// Left empty, so the inherited border rectangle is never drawn for buttons.
        /// </summary>
        public override void Draw(Bismuth.Framework.Primitives.PrimitiveBatch primitiveBatch)
        {
            // noop
        }
    }
}
