/*
 * Match options held as plain settable properties: rule type, default weapon, player and AI
 * counts, winning score, time, team mode and world id.
 */
using MeIsland.Rules;

namespace MeIsland.Settings
{
    public class RuleSettings
    {
        public GameRulesType GameType { get; set; }

        public int DefaultWeapon { get; set; }

        public int MaxPlayers { get; set; }

        public int AIPlayers { get; set; }

        public int WinningScore { get; set; }

        public int Time { get; set; }

        public bool IsTeamGame { get; set; }

        public int WorldId { get; set; }
    }
}
