/*
 * Describes one server found by discovery: its endpoint, measured latency, alive timer and
 * reported details. ToString returns the server name.
 */
using System;
using System.Net;

namespace MeIsland.Net
{
    public class ServerInfo
    {
        public double Latency { get; set; }
        public IPEndPoint EndPoint { get; set; }
        public Timer AliveTimer { get; set; }
        public Version Version { get; set; }
        public string ServerName { get; set; }
        public byte WorldId { get; set; }
        public byte Players { get; set; }
        public byte MaxPlayers { get; set; }

        public override string ToString()
        {
            return ServerName;
        }
    }
}
