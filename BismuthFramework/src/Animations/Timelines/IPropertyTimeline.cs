using Bismuth.Framework.Animations.EasingFunctions;
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// A timeline that animates one property of a target node.
    /// </summary>
    public interface IPropertyTimeline : ITimeline
    {
        /// <summary>
        /// Name of the node that Animation.Bind makes the Target; empty means the bound root.
        /// </summary>
        string TargetName { get; set; }

        INode Target { get; set; }

        IEasingFunction EasingFunction { get; set; }

        /// <summary>
        /// Length of the span that ends at EndTime.
        /// </summary>
        float Duration { get; set; }

        float EndTime { get; set; }
    }
}
