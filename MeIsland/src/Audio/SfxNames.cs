/*
 * Holds each sound effect as a string constant, so callers name sounds through fields rather than
 * typing literals. The string value is the key that gets passed along, and it does not always
 * match the field name: casing and underscores differ between groups.
 */
namespace MeIsland.Audio
{
    /// <summary>
    /// Logical sound-effect identifiers used throughout the game.
    /// </summary>
    public static class SfxNames
    {
        // Menu UI
        public const string MENU_RWAARG = "menu_rwaarg";
        /// <summary>
        /// Menu values are lowercase snake_case, the same as the field names in lowercase.
        /// </summary>
        public const string MENU_UGAAH = "menu_ugaah";
        public const string MENU_SELECT = "menu_select";
        public const string MENU_MOVE = "menu_move";

        // Player movement / state
        public const string RUN = "run";
        public const string JUMP = "jump";
        public const string LAND = "land";
        public const string LAND_HARD = "land_hard";
        public const string DAZE = "daze";
        public const string DEATH = "death";
        public const string HURTS = "hurts";

        // Weapons / hits
        public const string CLUB_HIT_PLAYER = "club_hit_player";
        public const string CLUB_HIT_ROCK = "club_hit_rock";
        public const string ROCK_HIT_ROCK = "rock_hit_rock";
        public const string ROCK_HIT_GROUND = "rock_hit_ground";
        public const string SWING = "swing";

        // Match / scoring
        public const string SKULL_CRUSH = "skullcrush";
        public const string SCORE = "score";
        public const string FAIL = "fail";
        public const string SPAWN = "spawn";
        public const string SPAWN_SHOUT = "spawn_shout";
        public const string VICTORY_TAUNT = "victory_taunt";

        // Club-specific
        public const string CLUB_SWING = "club_swing";
        /// <summary>
        /// CLUB_SWING, CLUB_SWING_RELEASE and SWING are three separate keys, so each needs its own
        /// sound.
        /// </summary>
        public const string CLUB_SWING_RELEASE = "club_swing_release";

        /// <summary>
        /// From here the values are PascalCase and equal to their field names, unlike the
        /// snake_case values above.
        /// </summary>
        public const string PowerUp = "PowerUp";
        public const string AnimalHit = "AnimalHit";
        public const string JetPack = "JetPack";
        public const string Squeaky = "Squeaky";
        public const string Beep = "Beep";
        public const string HammerSmash = "HammerSmash";
        public const string WhistleGO = "WhistleGO";
        public const string WhistleStop = "WhistleStop";

        // Ball / goals
        public const string BallHit = "ball_hit";
        /// <summary>
        /// BallHit and Goal have PascalCase field names but lowercase snake_case values, "ball_hit"
        /// and "goal".
        /// </summary>
        public const string Goal = "goal";

        /// <summary>
        /// These values keep the field names' exact casing, for example "WhistleGO" and
        /// "BoomerangCatch".
        /// </summary>
        public const string BismuthJingle = "BismuthJingle";
        public const string One = "One";
        public const string Two = "Two";
        public const string Three = "Three";
        public const string Go = "Go";
        public const string BoomerangCatch = "BoomerangCatch";
        public const string Lightning = "Lightning";
        public const string FireOff = "FireOff";
    }
}
