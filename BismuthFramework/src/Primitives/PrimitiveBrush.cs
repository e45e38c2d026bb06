using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// Fill and border style of the shapes drawn by a primitive batch.
    /// </summary>
    public class PrimitiveBrush
    {
        public PrimitiveBrush()
        {
            BorderAlignment = BorderAlignment.Inside;
            FillColor = Color.Transparent;
            BorderColor = Color.Transparent;
        }

        public BorderAlignment BorderAlignment { get; set; }

        public Color BorderColor { get; set; }

        public float BorderThickness { get; set; }

        public Color FillColor { get; set; }
    }
}
