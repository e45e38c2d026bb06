/*
 * PropertyTimeline writes From into Transform.FlipY during the span and To from EndTime on.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.FlipY.
    /// </summary>
    public class FlipYTimeline : PropertyTimeline<bool>
    {
        protected override void SetValue(INode target, bool value)
        {
            target.Transform.FlipY = value;
        }
    }
}
