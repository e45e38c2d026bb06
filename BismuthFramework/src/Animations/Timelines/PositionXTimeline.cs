/*
 * Moves only X: the current Y is read back and kept, so a PositionYTimeline on the same node can
 * animate Y alongside it.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Position.X.
    /// </summary>
    public class PositionXTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.Position = new Vector2(value, target.Transform.Position.Y);
        }
    }
}
