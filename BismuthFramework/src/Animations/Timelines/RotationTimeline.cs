/*
 * Writes the interpolated angle to Transform.Rotation; From 0 To 1.5 gives 0.75 halfway through an
 * uneased span.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates Transform.Rotation (radians).
    /// </summary>
    public class RotationTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            target.Transform.Rotation = value;
        }
    }
}
