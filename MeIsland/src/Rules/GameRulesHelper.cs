/*
 * Converts between the three concrete rule sets and a GameRulesType value. The network extensions
 * send and read that value as a single byte. Create builds the matching rules object for a battle
 * scene, and GetGameRulesType maps an object back to its type by testing its runtime class.
 */
namespace MeIsland.Rules
{
    public static class GameRulesHelper
    {
        public static void Write(this Bismuth.Framework.Net.OutgoingMessage message, GameRulesType gameRulesType)
        {
            // The cast keeps only the low byte, so enum values must stay within 0-255 for
            // ReadGameRulesType to get the same value back.
            message.Write((byte)gameRulesType);
        }

        public static GameRulesType ReadGameRulesType(this Bismuth.Framework.Net.IncomingMessage message)
        {
            return (GameRulesType)message.ReadByte();
        }

        public static IGameRules Create(GameRulesType gameRulesType, MeIsland.Scenes.BattleScene scene)
        {
            switch (gameRulesType)
            {
                case GameRulesType.MeIsland:
                    return new MeIslandRules(scene);
                case GameRulesType.TurboElimination:
                    return new TurboEliminationRules(scene);
                case GameRulesType.RockLeague:
                    return new RockLeagueRules(scene);
                default:
                    // An unknown value, including one read from an unexpected byte, throws here
                    // instead of returning null.
                    throw new System.NotSupportedException();
            }
        }

        public static GameRulesType GetGameRulesType(this IGameRules gameRules)
        {
            // The tests use is, so a subclass of one of these rules maps to its parent's type.
            // NullRules, like any other rules class, falls through and throws.
            if (gameRules is MeIslandRules)
                return GameRulesType.MeIsland;
            else if (gameRules is TurboEliminationRules)
                return GameRulesType.TurboElimination;
            else if (gameRules is RockLeagueRules)
                return GameRulesType.RockLeague;
            else
                throw new System.NotSupportedException();
        }
    }
}
