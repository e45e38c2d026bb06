/*
 * Holds every game setting with its defaults and reads or writes them as XML at one fixed path.
 * Load returns the deserialized object only when the file exists, parses, and has at least four
 * player slots. In every other case it returns a new Configuration built from the initializers
 * below. Save writes the whole object back to the same path.
 */
using System;
using System.IO;
using Bismuth.Framework.Xml;
using MeIsland.Rules;

namespace MeIsland.Settings
{
    /// <summary>
    /// All settings, kept as Configuration.xml beside the executable. A missing or unreadable file
    /// gives the defaults below.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The path is resolved from the application's base directory, so the file is found
        /// whatever the current working directory is.
        /// </summary>
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "Configuration.xml");

        public VideoSettings Video { get; set; } = new VideoSettings { Width = 1280, Height = 720 };

        public AudioSettings Audio { get; set; } = new AudioSettings { IsMusicEnabled = true };

        public NetworkSettings Network { get; set; } = new NetworkSettings { ServerName = "MeIsland Server", IP = "127.0.0.1", Port = 55555 };

        /// <summary>
        /// There are four empty slots by default, which is the smallest count Load accepts from a
        /// file.
        /// </summary>
        public PlayerSettings[] Players { get; set; } =
        {
            new PlayerSettings { Name = "", Customizations = new int[0] },
            new PlayerSettings { Name = "", Customizations = new int[0] },
            new PlayerSettings { Name = "", Customizations = new int[0] },
            new PlayerSettings { Name = "", Customizations = new int[0] },
        };

        public RuleSettings Rules { get; set; } = new RuleSettings
        {
            GameType = GameRulesType.MeIsland,
            DefaultWeapon = 1,
            MaxPlayers = 4,
            WinningScore = 10,
            Time = 5,
        };

        public static Configuration Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file that parses but has null or too few Players falls through to the
                    // defaults without anything being logged.
                    var configuration = new XmlSerializer<Configuration>().Load(FilePath);
                    // The game indexes four player slots, so a file with fewer is not usable.
                    if (configuration.Players != null && configuration.Players.Length >= 4)
                        return configuration;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; execution then continues to the defaults below.
                Console.WriteLine("Could not read " + FilePath + ": " + ex.Message);
            }

            return new Configuration();
        }

        public static void Save(Configuration configuration)
        {
            // There is no try here, so an I/O or serialization error propagates to the caller.
            new XmlSerializer<Configuration>().Save(FilePath, configuration);
        }
    }
}
