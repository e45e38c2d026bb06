/*
 * Display options: a full-screen flag, resolution auto-detection, and an explicit width and
 * height.
 */
namespace MeIsland.Settings
{
    public class VideoSettings
    {
        public bool IsFullScreen { get; set; }

        public bool AutoDetectResolution { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
