namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Something that applies values for a time.
    /// </summary>
    public interface ITimeline
    {
        /// <summary>
        /// Applies the values at time: frames inside an animation; an Animation itself takes the
        /// normalized position (0..1).
        /// </summary>
        void Update(float time);
    }
}
