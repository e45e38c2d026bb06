/*
 * Writes the interpolated float to Transform.ScaleX and leaves every other Transform property to
 * its own timeline.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.ScaleX.
    /// </summary>
    public class ScaleXTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.ScaleX = value;
        }
    }
}
