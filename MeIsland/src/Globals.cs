/*
 * Holds the shared font and the scale that SpriteFontHelper applies to measured widths.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland
{
    public static class Globals
    {
        public static SpriteFont Font { get; set; }
        public static float FontScale { get; set; }
    }
}
