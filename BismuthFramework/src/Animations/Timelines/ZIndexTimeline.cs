/*
 * ZIndex gets the rounded int lerp: From 0 To 3 halfway gives Math.Round(1.5) = 2.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates ZIndex.
    /// </summary>
    public class ZIndexTimeline : PropertyTimeline<int>
    {
        protected override void SetValue(INode target, int value)
        {
            target.ZIndex = value;
        }
    }
}
