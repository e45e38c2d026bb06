/*
 * Converts mouse positions between window pixels and the scaled virtual coordinates of the
 * resolution manager, in both directions.
 */
using Bismuth.Framework;
using Bismuth.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeIsland.Common
{
    public static class MouseHelper
    {
        public static Vector2 GetPosition(this MouseState ms, ResolutionManager resolutionManager)
        {
            Viewport viewport = resolutionManager.DisplayViewport;
            // Removes the viewport offset, then undoes the scaling: with a scale of 2 and a
            // viewport X of 100, window x 300 becomes 100.
            return Vector2.Transform(ms.GetPosition() - new Vector2(viewport.X, viewport.Y), Matrix.Invert(resolutionManager.TransformMatrix));
        }

        public static void SetPosition(Vector2 position, ResolutionManager resolutionManager)
        {
            Viewport viewport = resolutionManager.DisplayViewport;
            position = Vector2.Transform(position, resolutionManager.TransformMatrix) + new Vector2(viewport.X, viewport.Y);
            Mouse.SetPosition((int)position.X, (int)position.Y);
        }
    }
}
