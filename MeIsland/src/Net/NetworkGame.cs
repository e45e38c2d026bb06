/*
 * Base for a networked match that keeps the actors, remote players and local players, and routes
 * session events to the game rules and to callbacks. Subclasses override the virtual operations,
 * such as Spawn, Destroy or Score, and call the protected Raise methods when an event takes
 * effect; these update GameRules, the actor or the player. Find and FindPlayer are linear searches
 * that return the first match or null.
 */
using System;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using MeIsland.Actors;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using MeIsland.Rules;

namespace MeIsland.Net
{
    public abstract class NetworkGame
    {
        private readonly List<INetworkActor> _actors = new List<INetworkActor>();
        private readonly List<NetworkPlayer> _networkPlayers = new List<NetworkPlayer>();
        private readonly List<NetworkPlayer> _localPlayers = new List<NetworkPlayer>();

        public NetworkGame(MainGame game)
        {
            Game = game;
        }

        public bool IsServer { get; protected set; }

        public MainGame Game { get; private set; }
        public NetworkPeer Peer { get; protected set; }
        
        /// <summary>
        /// Must be set before RaiseSpawn, RaiseDestroy, RaiseScore, RaiseWinner or RaiseNewMatch,
        /// which all call it without a null check.
        /// </summary>
        public IGameRules GameRules { get; set; }

        public List<INetworkActor> Actors
        {
            get { return _actors; }
        }

        public List<NetworkPlayer> NetworkPlayers
        {
            get { return _networkPlayers; }    
        }

        public List<NetworkPlayer> LocalPlayers
        {
            get { return _localPlayers; }    
        }

        public INetworkActor Find(ushort networkId)
        {
            for (var i = 0; i < _actors.Count; i++)
            {
                if (_actors[i].NetworkId == networkId)
                {
                    return _actors[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Searches only NetworkPlayers; LocalPlayers are not consulted.
        /// </summary>
        public NetworkPlayer FindPlayer(byte playerId)
        {
            for (var i = 0; i < _networkPlayers.Count; i++)
            {
                if (_networkPlayers[i].PlayerId == playerId)
                {
                    return _networkPlayers[i];
                }
            }

            return null;
        }

        protected INetworkActor CreateActor(ActorType actorType)
        {
            var actor = Game.ActorRepository.Create(actorType);
            // Gives the new actor a back-reference to this game before returning it.
            actor.NetworkGame = this;

            return actor;
        }

		/// <summary>
		/// PlayerJoined and PlayerDisconnected are null-checked when raised, but RaiseChangeWorld
		/// calls WorldChanged directly, so WorldChanged must be set before a world change is
		/// raised.
		/// </summary>
		public Action ConnectionToServerLost { get; set; }
		public Action<NetworkPlayer> PlayerJoined { get; set; }
        public Action<NetworkPlayer> PlayerDisconnected { get; set; }
        public Func<GameRulesType, IGameRules> CreateGameRules { get; set; }
        public Action<byte> WorldChanged { get; set; }
        
        public abstract void Begin();
        public virtual void Join(NetworkPlayer player) { }
        public abstract void End();

        public virtual void RemoveAllPlayers() { }

        /// <summary>
        /// The base version does nothing, so the position overload below only has an effect when an
        /// override creates the actor and runs the initializer.
        /// </summary>
        public virtual void Spawn(ActorType actorType, byte ownerId, Action<INetworkActor> initializer) { }
        public void Spawn(ActorType actorType, byte ownerId, Vector2 position, Vector2 velocity, float rotation)
        {
            Spawn(actorType, ownerId, a =>
            {
                // The initializer casts, so the spawned actor must be a NetworkActor.
                var actor = (NetworkActor)a;

                actor.SetPosition(position);                
                actor.SetRotation(rotation);                
                actor.Body.Velocity = velocity;
            });
        }

        public virtual void Destroy(INetworkActor actor) { }
        public virtual void DestroyAllActors() { }

        public virtual void ChangeWorld(byte worldId) { }
        public virtual void ChangeTeam(byte playerId, byte team) { }

        public virtual void Score(byte targetPlayerId, byte otherPlayerId) { }

        public virtual void Winner(byte playerId) { }
        
        public virtual void NewMatch(byte worldId, int seconds) { }

        protected void RaisePlayerJoined(NetworkPlayer player)
        {
            if (PlayerJoined != null)
            {
                PlayerJoined(player);
            }
        }

        protected void RaisePlayerDisconnected(NetworkPlayer player)
        {
            if (PlayerDisconnected != null)
            {
                PlayerDisconnected(player);
            }
        }

        /// <summary>
        /// The rules see the actor before its own Spawned hook runs; RaiseDestroy keeps the same
        /// order.
        /// </summary>
        protected void RaiseSpawn(INetworkActor actor)
        {
            GameRules.Spawn(actor);
            actor.Spawned();
        }

        protected void RaiseDestroy(INetworkActor actor)
        {
            GameRules.Destroy(actor);
            actor.Destroyed();
        }

        protected void RaiseChangeWorld(byte worldId)
        {
            WorldChanged(worldId);
        }

        protected void RaiseChangeTeam(byte playerId, byte team)
        {
            var player = FindPlayer(playerId);

            // Unknown player IDs are ignored.
            if (player != null)
            {
                player.Team = team;
            }          
        }

        /// <summary>
        /// Either player may be null when its ID is not in NetworkPlayers; GameRules receives it as
        /// it is, and RaiseWinner behaves the same way.
        /// </summary>
        protected void RaiseScore(byte targetId, byte otherId)
        {
            var target = FindPlayer(targetId);
            var other = FindPlayer(otherId);

            GameRules.Score(target, other);
        }

        protected void RaiseWinner(byte playerId)
        {
            var player = FindPlayer(playerId);

            GameRules.Winner(player);
        }

        protected void RaiseNewMatch(byte worldId, int seconds)
        {
            GameRules.NewMatch(worldId, seconds);
        }
    }
}
