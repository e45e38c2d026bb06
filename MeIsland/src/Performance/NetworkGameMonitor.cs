/*
 * Draws a network debug overlay. Each Update keeps exactly one NetworkConnectionMonitor per peer
 * connection, matched by position and by connection object. Draw then prints the message pool
 * sizes and the actor and player counts, and stacks each connection monitor below that text.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using Bismuth.Framework.Sprites;
using MeIsland.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Performance
{
    public class NetworkGameMonitor
    {
        private readonly MainGame _game;
        private readonly NetworkGame _networkGame;
        private readonly NetworkPeer _peer;
        private readonly List<NetworkConnectionMonitor> _connectionMonitors = new List<NetworkConnectionMonitor>();

        public NetworkGameMonitor(MainGame game, NetworkGame networkGame)
        {
            _game = game;
            _networkGame = networkGame;
            _peer = networkGame.Peer;
        }

        public void Update(GameTime gameTime)
        {
            // Brings the monitors in line with the connection list in one pass. A slot past the
            // end of the monitors gains a new monitor, and a monitor whose connection no longer
            // matches its slot is removed so the slot is checked again. For example, with monitors
            // [A, B] and connections [B, C], A is dropped, B then matches slot 0, and C gets a new
            // monitor at slot 1.
            for (int i = 0; i < _connectionMonitors.Count || i < _peer.Connections.Count; i++) {
                if (i >= _connectionMonitors.Count) {
                    _connectionMonitors.Add(new NetworkConnectionMonitor(_game, _peer.Connections[i]));
                } else if (i >= _peer.Connections.Count || _connectionMonitors[i].Connection != _peer.Connections[i]) {
                    _connectionMonitors.RemoveAt(i);
                    i--;
                }
            }
            // Monitors are updated only after the list matches the peer's connections, so none of
            // them refers to a connection no longer listed.
            for (int i = 0; i < _connectionMonitors.Count; i++) {
                _connectionMonitors[i].Update(gameTime);
            }
        }

        public void Draw(GameTime gameTime)
        {
            var spriteBatch = _game.XnaSpriteBatch;
            spriteBatch.Begin(_game.ResolutionManager.TransformMatrix);
            var position = Vector2.Zero;
            var text = "OPool: " + _peer.OutgoingMessagePool.Count + " IPool: " + _peer.IncomingMessagePool.Count;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = "Actors: " + _networkGame.Actors.Count;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = "Local players: " + _networkGame.LocalPlayers.Count + " Network players: " + _networkGame.NetworkPlayers.Count;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 32;

            // Each connection panel takes a fixed block of vertical space, so the panels stack in
            // the order of the peer's connection list.
            for (int i = 0; i < _connectionMonitors.Count; i++) {
                _connectionMonitors[i].Draw(spriteBatch, position);
                position.Y += 220;
            }
            _game.XnaSpriteBatch.End();
        }
    }
}
