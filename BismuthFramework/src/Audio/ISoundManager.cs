using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Audio
{
    public interface ISoundManager
    {
        /// <summary>
        /// Plays a cue to its end (fire and forget).
        /// </summary>
        void PlayCue(string cueName);

        /// <summary>
        /// A new cue the caller plays and stops.
        /// </summary>
        ICue GetCue(string cueName);

        /// <summary>
        /// Call once per frame.
        /// </summary>
        void Update(GameTime gameTime);
    }
}
