namespace MeIsland.Animations
{
    using Bismuth.Framework.Animations.Timelines;
    using Bismuth.Framework.SceneGraph;

    /// <summary>
    /// Represents a timeline which supports blend in and out animations using SetFrom and SetTo
    /// </summary>
    public interface IBlendTimeline
    {
        #region Properties

        /// <summary>
        /// The underlying timeline whose value is blended.
        /// </summary>
        IPropertyTimeline Timeline { get; }

        #endregion

        #region Functions

        /// <summary>
        /// Sets the value to the start of the animation
        /// </summary>
        void SetFrom();

        /// <summary>
        /// Sets the value to the end of the animation
        /// </summary>
        void SetTo();

        #endregion
    }
}
