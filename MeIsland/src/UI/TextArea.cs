/*
 * Draws a single string with a sprite batch, placed by the horizontal and vertical alignment
 * settings. The constructor takes font and scale from Globals and sets colour and alignment
 * defaults. The primitive-batch Draw adds nothing.
 */
using Bismuth.Framework;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.UI
{
	public class TextArea : UIElement, ISprite
	{
		public SpriteFont Font { get; set; }

		public float FontScale { get; set; }

		public Color FontColor { get; set; }

		public TextHorizontalAlignment HorizontalAlignment { get; set; }

		public TextVerticalAlignment VerticalAlignment { get; set; }

		public TextWrapping Wrapping { get; set; }

		public string Text { get; set; }

		public TextArea()
		{
            // Font
            Font = Globals.Font;
            FontScale = Globals.FontScale;
			FontColor = Color.DarkRed;

			// Alignment
			HorizontalAlignment = TextHorizontalAlignment.Left;
			VerticalAlignment = TextVerticalAlignment.Center;

			// Text
			Text = string.Empty;
		}

		public void Draw(ISpriteBatch spriteBatch)
		{
			// Test text existing
			if (Text == null)
			{
				// A null Text draws nothing; an empty string is still measured and drawn.
				return;
			}

			// Measure the text
			var measurement = Font.MeasureString(Text) * FontScale;

			// Find the center
			var center = Bounds.Center();

			// Find corner
			var origin = center - measurement * 0.5f;
			
			// Test left
			if (HorizontalAlignment == TextHorizontalAlignment.Left)
			{
				// Center alignment keeps the centred corner: a 40-wide text in bounds centred at X
				// 50 starts at 30, while Left moves it to 0.
				origin.X = 0;
			}
			// Test right
			else if (HorizontalAlignment == TextHorizontalAlignment.Right)
			{
				// Right puts the text's right edge at local X 0, so the 40-wide example spans -40
				// to 0.
				origin.X = -measurement.X;
			}

			// Test top
			if (VerticalAlignment == TextVerticalAlignment.Top)
			{
				origin.Y = 0;
			}
			// Test bottom
			else if (VerticalAlignment == TextVerticalAlignment.Bottom)
			{
				origin.Y = -measurement.Y;
			}

			// Barf
			spriteBatch.DrawString(
				Font,
				Text,
				Transform.WorldPosition + origin,
				FontColor,
				FontScale);
		}

		public override void Draw(PrimitiveBatch primitiveBatch)
		{
		}
	}
}
