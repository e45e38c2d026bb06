/*
 * Wraps a rules type and gives it a display name: MeIsland shows as "Free For All",
 * TurboElimination as "Turbo Elimination", and any other type as its enum name.
 */
using System;
using MeIsland.Rules;

namespace MeIsland.Rules
{
    public struct GameRulesInfo
    {
        public readonly GameRulesType Type;

        public GameRulesInfo(GameRulesType type)
        {
            Type = type;
        }

        public override String ToString()
        {
            if (Type == GameRulesType.MeIsland)
                return "Free For All";
            else if (Type == GameRulesType.TurboElimination)
                return "Turbo Elimination";

            return Type.ToString();
        }
    }
}
