/*
 * Moves a background layer by the camera's distance from the world center times a per-axis factor.
 * With the camera 100 units right and a factor of 0.5, the layer offset is 50.
 */
using Bismuth.Framework.SceneGraph;

using Microsoft.Xna.Framework;

namespace MeIsland.Layers
{
    public class ParallaxLayer : Node, IParallaxLayer
    {
        public Vector2 ScrollingFactor
        {
            get;
            set;
        }

        public void UpdateOffset(Vector2 worldCenter, Vector2 cameraPosition, float cameraZoom)
        {
            Transform.Position = (cameraPosition - worldCenter) * this.ScrollingFactor;
        }
    }
}
