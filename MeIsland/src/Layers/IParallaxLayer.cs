using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Layers
{
    /// <summary>
    /// Represents a background layer which should be offset when the camera moves
    /// </summary>
    public interface IParallaxLayer : INode
    {
        /// <summary>
        /// Computes the world-space offset for the layer based on the camera
        /// </summary>
        /// <param name="worldCenter">The center of the world</param>
        /// <param name="cameraPosition">The position of the camera on the level</param>
        /// <param name="cameraZoom">The zoom level of the camera</param>
        void UpdateOffset(Vector2 worldCenter, Vector2 cameraPosition, float cameraZoom);
    }
}
