/*
 * Creates a shared 1x1 white texture; WhitePixel stays null until Initialize runs with a graphics
 * device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Helpers
{
    public class Texture2DHelper
    {
        public static Texture2D WhitePixel { get; private set; }

        public static void Initialize(GraphicsDevice graphicsDevice)
        {
            WhitePixel = new Texture2D(graphicsDevice, 1, 1);
            WhitePixel.SetData(new[] { Color.White });
        }
    }
}
