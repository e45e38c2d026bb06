using Bismuth.Framework;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.UI
{
	/// <summary>
	/// While unfocused, empty, whitespace or "0" text shows a faded "No Limit" placeholder in place
	/// of the value.
	/// </summary>
	public class NumericTextBox : TextBox
	{
		public override void Draw(ISpriteBatch spriteBatch)
		{
			// See if highlighted
			if (!IsFocused)
			{
				// See if default or empty
				if (string.IsNullOrWhiteSpace(Text) ||
					Text == "0")
				{
					// Placeholder positioning matches TextBox.Draw, so the placeholder sits where
					// typed text would appear.
					var placeholder = "No Limit";

					// Measure the placeholder
					var measurement = Font.MeasureString(placeholder) * FontScale * 0.5f;

					// Find the center
					var center = Bounds.Center();

					// Find corner
					var origin = center - measurement;
					origin.X = Padding;

					// Draw
					spriteBatch.DrawString(
						Font,
						placeholder,
						Transform.WorldPosition + origin,
						Color.Black * 0.3f,
						FontScale);

					// Done
					return;
				}
			}

			// Draw base
			base.Draw(spriteBatch);
		}
	}
}
