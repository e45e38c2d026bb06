namespace MeIsland.Earthquakes
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Represents an earthquake animation
    /// </summary>
    public interface IEarthquake
    {
        /// <summary>
        /// Offset transform for the shake, meant to be combined with the camera transform.
        /// </summary>
        Matrix Matrix { get; }

        /// <summary>
        /// Gets whether or not this events animation is finished
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Updates the system
        /// </summary>
        /// <param name="gameTime">The timing of the frame</param>
        void Update(GameTime gameTime);
    }
}
