/*
 * Replaces the whole Transform.Position with the Vector2.Lerp result, so X and Y move together;
 * the PositionX and PositionY timelines change one axis each.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Position.
    /// </summary>
    public class PositionTimeline : PropertyTimeline<Vector2>
    {
        protected override void SetValue(INode target, Vector2 value)
        {
            target.Transform.Position = value;
        }
    }
}
