namespace MeIsland.Animations
{
    using Bismuth.Framework.Animations.Timelines;
    using Bismuth.Framework.SceneGraph;

    /// <summary>
    /// Saves and resets a node's state before an animation and restores it when finished
    /// </summary>
    public interface IPropertyResetter
    {
        /// <summary>
        /// The node whose state is stored and restored. It must be set before Store or Reset is
        /// called.
        /// </summary>
        INode Target { get; set; }

        /// <summary>
        /// Stores the current state of the node before the animation will be played
        /// </summary>
        void Store();

        /// <summary>
        /// Resets the properties of the node to the state before the animation
        /// </summary>
        void Reset();
    }
}
