using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Layers
{
    /// <summary>
    /// A scene node whose position follows the camera in order to fake depth.
    /// </summary>
    public interface IParallaxLayer : INode
    {
        void UpdateOffset(Vector2 worldCenter, Vector2 cameraPosition, float cameraZoom);
    }
}
