/*
 * Describes one mesh row: its base height Y, its depth Z, how strongly it follows the wave, and
 * its vertex colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace MeIsland.Liquids
{
    public class WaterMesh3DRowDefinition
    {
        public float Y { get; set; }
        public float Z { get; set; }
        public float WaveScale { get; set; }
        public Color Color { get; set; }
    }
}
