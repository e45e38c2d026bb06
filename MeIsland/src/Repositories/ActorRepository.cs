/*
 * Maps each actor type to a content asset name and loads network actors from it, and adds
 * extension methods that send an actor type over network messages. The constructor builds a lookup
 * array indexed by the type's byte value. Create uses that array to load the asset and stamp the
 * actor with the requested type.
 */
using System;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using MeIsland.Net;

namespace MeIsland.Repositories
{
    public class ActorRepository
    {
        private readonly IContentManager _contentManager;
        /// <summary>
        /// Indexed by (byte)ActorType and sized to the 23 entries, so every listed type must
        /// convert to a byte below 23. If two types shared a value, the later entry's asset name
        /// would fill that slot.
        /// </summary>
        private readonly string[] _assetNames;

        public ActorRepository(IContentManager contentManager)
        {
            _contentManager = contentManager;

            // None maps to an empty asset name.
            var info = new[] {
                new ActorInfo(ActorType.None, ""),
                new ActorInfo(ActorType.Caveman, "Actors/Caveman"),
                new ActorInfo(ActorType.Dax, "Actors/Dax"),
                new ActorInfo(ActorType.TropicalIsland, "Actors/Islands/TropicalIsland"),
                new ActorInfo(ActorType.LavaIsland, "Actors/Islands/LavaIsland"),
                new ActorInfo(ActorType.NightIsland, "Actors/Islands/NightIsland"),
                new ActorInfo(ActorType.TreeRaft, "Actors/Islands/TreeRaft"),
                new ActorInfo(ActorType.SwampRaft, "Actors/Islands/SwampRaft"),
                new ActorInfo(ActorType.SportIsland, "Actors/Islands/SportIsland"),
                new ActorInfo(ActorType.BalancedRocks, "Actors/Islands/BalancedRocks"),
                new ActorInfo(ActorType.Boulder, "Actors/Boulder"),
                new ActorInfo(ActorType.LavaBoulder, "Actors/LavaBoulder"),
                new ActorInfo(ActorType.Acorn, "Actors/Acorn"),
                new ActorInfo(ActorType.Ruby, "Actors/Ruby"),
                new ActorInfo(ActorType.Bee, "Actors/Creatures/Bee"),
                new ActorInfo(ActorType.Bat, "Actors/Creatures/Bat"),
                new ActorInfo(ActorType.Mosquito, "Actors/Creatures/Mosquito"),
                new ActorInfo(ActorType.TinyMosquito, "Actors/Creatures/TinyMosquito"),
                new ActorInfo(ActorType.Dragonfly, "Actors/Creatures/Dragonfly"),
                new ActorInfo(ActorType.Grasshopper, "Actors/Creatures/Grasshopper"),
                new ActorInfo(ActorType.RockBall, "Actors/RockBall"),
                new ActorInfo(ActorType.Boomerang, "Actors/Weapons/Boomerang"),
                new ActorInfo(ActorType.BigIsland, "Actors/Islands/BigIsland")
            };

            _assetNames = new string[info.Length];
            for (int i = 0; i < info.Length; i++)
            {
                var item = info[i];
                _assetNames[(byte)item.Type] = item.AssetName;
            }
        }

        /// <summary>
        /// Looks up the asset by the type's byte value, loads it through the content manager and
        /// sets its Type to the requested one before returning it.
        /// </summary>
        public INetworkActor Create(ActorType type)
        {
            var actor = _contentManager.Load<INetworkActor>(_assetNames[(byte)type], true);
            actor.Type = type;

            return actor;
        }

        private class ActorInfo
        {
            public readonly ActorType Type;
            public readonly string AssetName;

            public ActorInfo(ActorType type, string assetName)
            {
                Type = type;
                AssetName = assetName;
            }
        }
    }

    /// <summary>
    /// Each actor type travels as a single byte, so Write and ReadActorType must be used at
    /// matching positions in a message.
    /// </summary>
    public static class ActorTypeHelper
    {
        public static void Write(this OutgoingMessage message, ActorType actorType)
        {
            message.Write((byte)actorType);
        }

        public static ActorType ReadActorType(this IncomingMessage message)
        {
            return (ActorType)message.ReadByte();
        }
    }
}
