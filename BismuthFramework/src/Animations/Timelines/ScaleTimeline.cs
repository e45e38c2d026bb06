/*
 * Writes one interpolated float to Transform.Scale; the ScaleX and ScaleY timelines write the
 * per-axis properties instead.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Scale.
    /// </summary>
    public class ScaleTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.Scale = value;
        }
    }
}
