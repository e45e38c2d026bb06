/*
 * Groups one machine's ID, its network connection and its player list. The list is returned
 * directly, so callers change it through Players.
 */
using System.Collections.Generic;
using Bismuth.Framework.Net;

namespace MeIsland.Net
{
    public class ClientMachine
    {
        private readonly List<NetworkPlayer> _players = new List<NetworkPlayer>();

        public ClientMachine(byte machineId, NetworkConnection connection)
        {
            MachineId = machineId;
            Connection = connection;
        }

        public byte MachineId { get; private set; }
        public NetworkConnection Connection { get; private set; }
        public List<NetworkPlayer> Players { get { return _players; } }
    }
}
