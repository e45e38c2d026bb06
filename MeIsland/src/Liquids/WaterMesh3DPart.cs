/*
 * Holds the settings for one layer of the water mesh: its texture and tiling, lighting, opacity,
 * and the rows that WaterMesh3D draws across its columns. The defaults are a texture scale of one,
 * lighting on and full opacity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Matrix = Microsoft.Xna.Framework.Matrix;
using MeIsland.Helpers;

namespace MeIsland.Liquids
{
    public class WaterMesh3DPart
    {
        public WaterMesh3DPart()
        {
            TextureScale = Vector2.One;
            LightingEnabled = true;
            Alpha = 1.0f;
        }

        public Texture2D Texture { get; set; }
        public Vector2 TextureScale { get; set; }
        public bool LightingEnabled { get; set; }
        public float Alpha { get; set; }
        public WaterMesh3DRowDefinition[] RowDefinitions { get; set; }
    }
}
