/*
 * PropertyTimeline writes From into Transform.FlipX during the span and To from EndTime on.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.FlipX.
    /// </summary>
    public class FlipXTimeline : PropertyTimeline<bool>
    {
        protected override void SetValue(INode target, bool value)
        {
            target.Transform.FlipX = value;
        }
    }
}
