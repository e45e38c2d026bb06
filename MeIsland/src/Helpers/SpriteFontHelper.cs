/*
 * Shortens text one character at a time until its scaled width fits maxLength, then appends an
 * ellipsis. Text that already fits comes back unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Helpers
{
    public static class SpriteFontHelper
    {
        public static string TrimString(this SpriteFont font, string text, int maxLength)
        {
            // Widths are scaled by Globals.FontScale, so a scale of zero makes any text fit a
            // non-negative maxLength.
            float x = font.MeasureString(text).X * Globals.FontScale;

            if (x > maxLength)
            {
                while (x > maxLength)
                {
                    text = text.Substring(0, text.Length - 1);
                    x = font.MeasureString(text).X * Globals.FontScale;
                }
                return text + "...";
            }

            return text;
        }
    }
}
