using Bismuth.Framework;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Input;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace MeIsland.UI
{
	/// <summary>
	/// Single-line text entry. Characters come from TextBoxHelper.KeyPress and are accepted only
	/// while the text still fits inside the box width minus padding on both sides.
	/// </summary>
	public class TextBox : UIElement, ISprite
	{
		public SpriteFont Font { get; set; }

		public float FontScale { get; set; }

		public Color FontColor { get; set; }

		public string Text { get; set; }

		public float Padding { get; set; }

		public TextBox()
		{
			// Padding
			Padding = 4f;

			// Text
			Text = string.Empty;
		}

		public override void Initialize()
		{
			// Font
			Font = Globals.Font;
			FontScale = Globals.FontScale;
			FontColor = Color.DarkRed;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			var inputState = InputState.GetState();
			var ks = inputState.KeyboardState;
			var ms = inputState.MouseState;

			// Test if mouse over
			if (IsMouseOver)
			{
				// Test left or right mouse down
				if (ms.IsButtonPressedOnce(MouseButtons.Left) || ms.IsButtonPressedOnce(MouseButtons.Right))
				{
					// Test for selection group
					var parentSelectionGroup = Parent as SelectionGroup;
					// Inside a SelectionGroup the group does the selecting, so any previously
					// selected sibling gets deselected first.
					if (parentSelectionGroup != null)
					{
						// Select
						parentSelectionGroup.Select(this);
					}
					else
					{
						// Select
						IsSelected = true;
					}
				}
			}

			// Test left or right mouse down
			if (ms.IsButtonPressedOnce(MouseButtons.Left) || ms.IsButtonPressedOnce(MouseButtons.Right))
			{
				// Focus if mouse over
				IsFocused = IsMouseOver;
			}

			// Test focused
			if (IsFocused)
			{
				// Test adding character
				var newText = Text + TextBoxHelper.KeyPress(ks) + " ";
				// A trailing space is measured too, so there is always room left for the cursor,
				// which is drawn one space wide after the text.
				if (Font.MeasureString(newText).X * FontScale < Bounds.ToRectangle().Width - Padding * 2)
				{
					// KeyPress is called again here instead of reusing the measured string. That
					// second call must give the same result within the frame.
					Text += TextBoxHelper.KeyPress(ks);
				}

				// Test removing character
				if (ks.IsKeyPressedOnce(Keys.Back))
				{
					// If Backspace is pressed on empty text, nothing happens.
					if (Text.Length > 0)
					{
						Text = Text.Substring(0, Text.Length - 1);
					}
				}
			}

			// Test selected
			FontColor = IsSelected ? Color.White : Color.DarkRed;
		}

		public virtual void Draw(ISpriteBatch spriteBatch)
		{
			// Measure the text
			var measurement = Font.MeasureString(Text) * FontScale * 0.5f;

			// Find the center
			var center = Bounds.Center();

			// Find corner
			var origin = center - measurement;
			// The text is vertically centred but left-aligned at Padding. X is set absolutely, not
			// offset from the centre.
			origin.X = Padding;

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
			base.Draw(primitiveBatch);

			// Test focused state
			if (IsFocused)
			{
				DrawCursor(primitiveBatch);
			}
		}

		private void DrawCursor(PrimitiveBatch primitiveBatch)
		{
			// First, create a primitive brush
			var brush = new PrimitiveBrush()
			{
				BorderAlignment = BorderAlignment.Inside,
				FillColor = FontColor,
				BorderColor = FontColor,
				BorderThickness = 1f
			};

			// Measure a space, this is what the cursor size will be
			var cursorSize = Font.MeasureString(" ") * FontScale;

			// Measure the text, this will result in the perfect cursor position
			Vector2 measurement = Font.MeasureString(Text) * FontScale;

			// Find the center
			var center = Bounds.Center();

			// Find cursor corner
			var origin = center - cursorSize * 0.5f;

			// Adjust cursor corner
			origin.X = Padding;

			// Define cursor area
			var cursorArea = new Rectangle(
				(int)(measurement.X + origin.X),
				(int)origin.Y,
				(int)cursorSize.X,
				(int)cursorSize.Y);

			// Adjust cursor area
			cursorArea.X += 1;
			// This shrinks the cursor by one pixel on each side. For example, a 10x20 space
			// becomes an 8x18 rectangle.
			cursorArea.Y += 1;
			cursorArea.Width -= 2;
			cursorArea.Height -= 2;

			// Draw rectangle
			primitiveBatch.DrawRectangle(
				cursorArea,
				Vector2.Zero,
				brush,
				Transform.WorldMatrix);
		}
	}
}
