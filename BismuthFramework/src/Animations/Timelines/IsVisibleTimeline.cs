/*
 * PropertyTimeline sets IsVisible to From during the span and to To from EndTime on.
 */
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates IsVisible.
    /// </summary>
    public class IsVisibleTimeline : PropertyTimeline<bool>
    {
        protected override void SetValue(INode target, bool value)
        {
            target.IsVisible = value;
        }
    }
}
