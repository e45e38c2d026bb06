/*
 * One selectable row of a ListBox: it holds the wrapped object and its label, selects itself in
 * its parent ListBox when clicked, and draws a highlight with centered text.
 */
using Bismuth.Framework.Input;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Sprites;
using MeIsland.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ISprite = Bismuth.Framework.Sprites.ISprite;

namespace MeIsland.UI
{
    public class ListBoxItem : UIElement, ISprite
    {
        public object Item { get; set; }

        public SpriteFont Font { get; set; }
        public float FontScale { get; set; }
        public Color FontColor { get; set; }
        public string Text { get; set; }

        public override void Initialize()
        {
            // Without Initialize, Font is null and Draw throws when measuring Text.
            Font = Globals.Font;
            FontScale = Globals.FontScale;
            FontColor = Color.DarkRed;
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
                    // A click selects the row only when its parent is a ListBox.
                    var listBox = Parent as ListBox;
                    if (listBox != null)
                    {
                        listBox.Select(this);
                    }
                }
            }
        }

        public virtual void Draw(ISpriteBatch spriteBatch)
        {
            // A selected row gets a solid dark red fill with white text; a hovered row gets a 20%
            // tint.
            Color backgroundColor = IsSelected ? Color.DarkRed : (IsMouseOver ? Color.DarkRed * 0.2f : Color.Transparent);
            Color fontColor = IsSelected ? Color.White : Color.DarkRed;

            if (backgroundColor != Color.Transparent)
            {
                // The background is drawn through the game's own sprite batch, not the one passed
                // in, offset by the world position.
                MainGame.Instance.XnaSpriteBatch.Draw(Texture2DHelper.WhitePixel, (Bounds + Transform.WorldPosition).ToRectangle(), backgroundColor);
            }

            // Centers the text: a label measuring 100 by 20 at scale 0.5 gets origin (25, 5),
            // which is subtracted from the bounds center.
            Vector2 fontOrigin = (Font.MeasureString(Text) * FontScale) * 0.5f;
            Vector2 boundsCenter = Bounds.Center();
            Vector2 position = boundsCenter - fontOrigin;
            spriteBatch.DrawString(Font, Text, Transform.WorldPosition + position, fontColor, FontScale);
        }

        /// <summary>
        /// Draws nothing in the primitive pass.
        /// </summary>
        public override void Draw(PrimitiveBatch primitiveBatch)
        {
        }
    }
}
