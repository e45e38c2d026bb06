namespace Bismuth.Framework.Animations
{
    /// <summary>
    /// Playback state of an animation.
    /// </summary>
    public enum AnimationState
    {
        /// <summary>
        /// Not playing, and not stopped: new, or rewound by Reset.
        /// </summary>
        Paused,

        Playing,

        /// <summary>
        /// Reached its end (not looped) or stopped by Stop.
        /// </summary>
        Stopped
    }
}
