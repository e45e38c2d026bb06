namespace MeIsland.Net
{
    using System;
    using Bismuth.Framework.Net;
    using MeIsland.Repositories;

    /// <summary>
    /// An actor that is replicated over the network. It is spawned, updated and destroyed through
    /// messages.
    /// </summary>
    public interface INetworkActor
    {
        ActorType Type { get; set; }
        NetworkGame NetworkGame { get; set; }
        /// <summary>
        /// A 16-bit id allows at most 65536 networked actors at once.
        /// </summary>
        UInt16 NetworkId { get; set; }
        byte OwnerId { get; set; }
        /// <summary>
        /// Used to throttle how often updates are sent.
        /// </summary>
        int UpdateFrequency { get; set; }
        int UpdateFrequencyValue { get; set; }
        bool IsNetworkRelevant { get; set; }

        /// <summary>
        /// Requests that the next update be sent regardless of the frequency limit.
        /// </summary>
        void ForceUpdate();

        /// <summary>
        /// Every write must have a matching read, in the same field order, on the other side.
        /// </summary>
        void WriteSpawn(OutgoingMessage om);
        void ReadSpawn(IncomingMessage im);

        void WriteUpdate(OutgoingMessage om);
        void ReadUpdate(IncomingMessage im);

        void Spawned();
        void Destroyed();
    }

    /// <summary>
    /// Sent as a byte, so values must stay in order between versions.
    /// </summary>
    public enum MessageType : byte
    {
        None,
        /// <summary>
        /// The explicit value 16 pins Input and everything after it, so inserting entries before it
        /// changes the earlier values and can collide with Input.
        /// </summary>
        DiscoveryRequest,
        DiscoveryResponse,

        // client -> server
        ConnectionRequest,

        // server -> client
        ConnectionAccepted,
        ConnectionRejected,

        // server -> client
        PlayerJoined,

        // server -> client
        PlayerDisconnected,

        // server -> all clients
        PlayerAdd,

        // server -> all clients
        PlayerRemoveAll,

        // server -> all clients
        ActorSpawn,

        // server -> all clients
        ActorUpdate,

        // server -> all clients
        ActorDestroy,

        // server -> all clients
        ActorDestroyAll,

        // server -> all clients
        Join,

        // client -> server
        Input = 16,

        // client -> server
        ChangeWorld,

        // client -> server
        ChangeTeam,

        // server -> all clients
        Score,

        // server -> all clients
        Winner,

        // server -> all clients
        TakeDamage,

        // server -> all clients
        NewMatch,

        // server-> all clients
        GameRules
    }
}
