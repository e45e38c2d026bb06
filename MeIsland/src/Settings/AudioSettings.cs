/*
 * Holds one audio option: whether music is enabled.
 */
namespace MeIsland.Settings
{
    public class AudioSettings
    {
        public bool IsMusicEnabled { get; set; }
    }
}
