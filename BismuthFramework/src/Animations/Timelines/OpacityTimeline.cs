/*
 * Writes the interpolated float straight into Transform.Opacity; nothing here clamps it, so From
 * and To set its range.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Opacity.
    /// </summary>
    public class OpacityTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.Opacity = value;
        }
    }
}
