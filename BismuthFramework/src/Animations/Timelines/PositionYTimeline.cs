/*
 * Moves only Y: the current X is read back and kept, so a PositionXTimeline on the same node can
 * animate X alongside it.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Position.Y.
    /// </summary>
    public class PositionYTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.Position = new Vector2(target.Transform.Position.X, value);
        }
    }
}
