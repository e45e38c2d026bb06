using Bismuth.Framework.Animations.Timelines;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations
{
    /// <summary>
    /// Timelines played over frames on the nodes of a bound tree.
    /// </summary>
    public interface IAnimation
    {
        /// <summary>
        /// Frames per second while playing.
        /// </summary>
        float Fps { get; set; }

        /// <summary>
        /// Length in frames.
        /// </summary>
        float FrameCount { get; }

        /// <summary>
        /// Current position in frames, from 0 to FrameCount.
        /// </summary>
        float FrameTime { get; set; }

        AnimationState State { get; }

        /// <summary>
        /// The root timeline; its Update takes the normalized position FrameTime / FrameCount.
        /// </summary>
        ITimeline Timeline { get; }

        void Bind(INode root);

        void Play();

        void Stop();

        void Reset();

        void Update(GameTime gameTime);
    }
}
