/*
 * Writes the interpolated float to Transform.ScaleY and leaves every other Transform property to
 * its own timeline.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.ScaleY.
    /// </summary>
    public class ScaleYTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.ScaleY = value;
        }
    }
}
