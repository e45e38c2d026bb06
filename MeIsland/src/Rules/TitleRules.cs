/*
 * Runs the title-screen mode, where local players spawn and steer cavemen with no score, clock or
 * winner. The constructor stores the network game and world, and every other method reads them.
 * Each Update call first points each actor factory at the network game and runs its spawning, then
 * handles local input, then drops actors that have fallen out of the world. Spawn and Destroy are
 * the callbacks that place network actors into the world and take them out again. Write and Read
 * are both empty, so no rule state is sent between peers.
 */
using System;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Net;
using Bismuth.Framework.Sprites;
using MeIsland.Actors;
using MeIsland.Audio;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Rules {
    /// <summary>
    /// Title-screen mode: no teams, scoring or clock. Local players can spawn a caveman and move
    /// it.
    /// </summary>
    public class TitleRules : IGameRules {
        #region Fields

        private readonly NetworkGame _networkGame;
        private readonly BattleWorld _world;

        #endregion Fields

        public TitleRules(NetworkGame networkGame, BattleWorld world) {
            _networkGame = networkGame;
            _world = world;

            // Not a team game, so the caveman gets whatever team its player already carries; no
            // team is assigned here.
            IsTeamGame = false;
        }

        #region Properties

        public bool IsTeamGame { get; set; }
        public int WinningScore { get; set; }
        public int Time { get; set; }
        public int MaxPlayers { get; set; }
        public int AIPlayers { get; set; }

        #endregion Properties

        public void LoadContent() {
        }

        public void Initialize() {

        }

        /// <summary>
        /// Nothing is written. Read must stay empty as well, so that both sides agree on the
        /// message layout.
        /// </summary>
        public void Write(OutgoingMessage om) {

        }

        public void Read(IncomingMessage im) {

        }

        public void Score(NetworkPlayer target, NetworkPlayer other) {

        }

        public void Winner(NetworkPlayer target) {

        }

        public void Spawn(INetworkActor actor) {
            Spawn((NetworkActor) actor);
        }

        public void Destroy(INetworkActor actor) {
            Destroy(((NetworkActor)actor));
        }

        /// <summary>
        /// Actor setup runs before the type checks, so every actor has its world set and its
        /// game-object tree initialized before it is added.
        /// </summary>
        private void Spawn(NetworkActor actor) {
            actor.World = _world;
            GameObjectTree.Initialize(actor);
            if (actor is Caveman) {
                Caveman caveman = (Caveman) actor;
                NetworkPlayer player = _networkGame.FindPlayer(caveman.OwnerId);
                player.Caveman = caveman;
                caveman.Player = player;
                caveman.HasHelmet = true;
                caveman.SetHitBy(caveman.OwnerId);
                caveman.SetTeam(player.Team);
                caveman.Customizations.AddRange(player.Customizations);
                // Every title-screen caveman gets weapon index 2, with no server check.
                caveman.WeaponIndex = 2;
                // The caveman and the other non-Verlet actors are put on the first platform, so
                // the world needs at least one platform before anything spawns.
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
            else if (actor is VerletBasedActor) {
                _world.Add((VerletBasedActor) actor);
            }
            else {
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
        }

        /// <summary>
        /// A caveman that is not in the world's list is detached from its player's Dax instead of
        /// being removed from the world.
        /// </summary>
        private void Destroy(NetworkActor actor) {
            if (actor is Caveman) {
                Caveman caveman = (Caveman) actor;
                caveman.Player.Caveman = null;
                if (_world.Cavemen.Contains(caveman)) {
                    _world.Remove(actor);
                }
                else {
                    if (caveman.Player.Dax != null) {
                        caveman.Player.Dax.RemoveCaveman();
                    }
                }
            }
            else {
                _world.Remove(actor);
            }
        }

        public void NewMatch(byte worldId, int seconds) {
        }

        /// <summary>
        /// There is no server check here, so every peer updates the actor factories.
        /// </summary>
        public void Update(GameTime gameTime) {
            // The network game is assigned again on every frame, before UpdateSpawn, so each
            // factory has it when it spawns.
            for (int i = 0; i < _world.ActorFactories.Count; i++) {
                _world.ActorFactories[i].NetworkGame = _networkGame;
                _world.ActorFactories[i].UpdateSpawn(gameTime);
            }
            UpdateLocalPlayers(gameTime);
            UpdateDestroy();
        }

        public void Draw(ISpriteBatch spriteBatch) {
        }

        private void UpdateLocalPlayers(GameTime gameTime) {
            // Only local players are handled here; remote players drive their own cavemen.
            for (int i = 0; i < _networkGame.LocalPlayers.Count; i++) {
                NetworkPlayer networkPlayer = _networkGame.LocalPlayers[i];
                if (networkPlayer.Caveman == null) {
                    // A player can keep FireA held down; the spawn only fires while the player has
                    // no caveman.
                    if (networkPlayer.PlayerInput.FireA.IsPressed) {
                        ActorFactory factory = _world.PlayerStarts[0];
                        Vector2 position = factory.Transform.WorldPosition + factory.SpawnPosition.GetValue();
                        // Only a caveman is spawned, with zero velocity and no Dax, at the first
                        // player start plus that start's spawn offset.
                        _networkGame.Spawn(ActorType.Caveman, networkPlayer.PlayerId, position, Vector2.Zero, 0);
                    }
                }
                else if (networkPlayer.Dax == null) {
                    networkPlayer.Caveman.UpdateInput(networkPlayer.PlayerInput);
                }
            }
        }

        private void UpdateDestroy() {
            for (int i = 0; i < _world.PhysicsActors.Count; i++) {
                UpdateDestroy(_world.PhysicsActors[i]);
            }
        }

        private void UpdateDestroy(PhysicsActor actor) {
            // Actors are removed once they fall 200 units below the world's lower bound. Nothing
            // is scored.
            if (actor.Transform.Position.Y > _world.Bounds.Max.Y + 200) {
                // Network actors are handed to the network game, while other physics actors are
                // removed from the world directly.
                if (actor is INetworkActor) {
                    _networkGame.Destroy(((INetworkActor) actor));
                }
                else {
                    _world.Remove(actor);
                }
            }
        }
    }
}
