namespace MeIsland.Liquids
{
    using Bismuth.Framework.SceneGraph;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Represents an object which is a liquid layer and does splash effects on the water
    /// </summary>
    public interface IWaterNode : INode
    {
        /// <summary>
        /// Splashes the water at the given x position with the given force
        /// </summary>
        /// <param name="x">The x position to splash the water</param>
        /// <param name="force">The amount to splash the water</param>
        void Splash(float x, float force);

        /// <summary>
        /// Draws the background of this node, intented to draw under the parallax backgrounds but over the world background
        /// Is passed the position of the camera to do parallax with
        /// </summary>
        void DrawBack(Vector2 cameraPosition, float cameraZoom);

        /// <summary>
        /// Draws the front of this node, intented to draw over the parallax backgrounds but under the world
        /// </summary>
        void DrawFront(Vector2 cameraPosition, float cameraZoom);
    }
}
