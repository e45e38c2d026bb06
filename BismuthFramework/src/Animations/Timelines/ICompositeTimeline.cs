using System.Collections.Generic;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// A timeline made of child timelines.
    /// </summary>
    public interface ICompositeTimeline : ITimeline
    {
        IList<ITimeline> Children { get; }
    }
}
