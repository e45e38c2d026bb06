/*
 * Implements IGameRules with no behaviour. The properties only store values, and each method
 * returns without doing anything. In particular, Write adds nothing to a message and Read consumes
 * nothing from one, and GetGameRulesType has no type for this class.
 */
using MeIsland.Net;
using MeIsland.Scenes;

namespace MeIsland.Rules
{
    public class NullRules : IGameRules
    {
        public bool IsTeamGame { get; set; }

        public int WinningScore { get; set; }

        public int Time { get; set; }

        public int MaxPlayers { get; set; }

        public int AIPlayers { get; set; }

        public void LoadContent()
        {
        }

        public void Initialize()
        {
        }

        public void Write(Bismuth.Framework.Net.OutgoingMessage om)
        {
        }

        public void Read(Bismuth.Framework.Net.IncomingMessage im)
        {
        }

        public void Score(MeIsland.Net.NetworkPlayer target, MeIsland.Net.NetworkPlayer other)
        {
        }

        public void Winner(MeIsland.Net.NetworkPlayer target)
        {
        }

        public void Spawn(INetworkActor actor)
        {
        }

        public void Destroy(INetworkActor actor)
        {
        }

        public void NewMatch(byte worldId, int seconds)
        {
        }

        /// <summary>
        /// Update does nothing here, so no players join, spawn or score while these rules are
        /// active.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        public void Draw(Bismuth.Framework.Sprites.ISpriteBatch spriteBatch)
        {
        }
    }
}
