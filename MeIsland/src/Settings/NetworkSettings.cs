/*
 * Server name, IP, port and discovery address used for network play.
 */
namespace MeIsland.Settings
{
    public class NetworkSettings
    {
        public string ServerName { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Defaults to the IPv4 limited broadcast address.
        /// </summary>
        public string DiscoveryAddress { get; set; } = "255.255.255.255";
    }
}
