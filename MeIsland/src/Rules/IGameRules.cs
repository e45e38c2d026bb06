/*
 * Defines the match rule types and the contracts a rule set and a sudden-death mode must meet.
 * IGameRules covers setup, network serialisation, score and spawn events, and per-frame update and
 * drawing.
 */
namespace MeIsland.Rules
{
    using Bismuth.Framework.Net;
    using Bismuth.Framework.Sprites;
    using MeIsland.Net;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Represents the different types of game types
    /// This enum is sent across the network, so ordering is important for backwards compatibility
    /// </summary>
    public enum GameRulesType : byte
    {
        None,
        MeIsland,
        TurboElimination,
        /// <summary>
        /// Values run None = 0 to RockLeague = 3; a new type added at the end keeps every existing
        /// byte unchanged.
        /// </summary>
        RockLeague
    }

    public interface IGameRules
    {
        bool IsTeamGame { get; set; }
        int WinningScore { get; set; }
        int Time { get; set; }

        int MaxPlayers { get; set; }

        int AIPlayers { get; set; }

        void LoadContent();
        void Initialize();
        /// <summary>
        /// Write fills an OutgoingMessage and Read takes an IncomingMessage, so the two form a
        /// matching pair for the rule settings.
        /// </summary>
        void Write(OutgoingMessage om);
        void Read(IncomingMessage im);

        /// <summary>
        /// Score takes two players, a target and an other.
        /// </summary>
        void Score(NetworkPlayer target, NetworkPlayer other);
        void Winner(NetworkPlayer target);
        void Spawn(INetworkActor actor);
        void Destroy(INetworkActor actor);
        /// <summary>
        /// NewMatch is given the world as a byte id and the match length in seconds.
        /// </summary>
        void NewMatch(byte worldId, int seconds);
        void Update(GameTime gameTime);
        void Draw(ISpriteBatch spriteBatch);
    }

    public interface ISuddenDeathRules
    {
        void Activate();
        void Reset();
        void Update(GameTime gameTime);
    }
}
