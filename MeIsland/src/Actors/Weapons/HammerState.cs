/*
 * Hammer attack phases; the three HammerEnd values follow Hammer.
 */
namespace MeIsland.Actors.Weapons
{
    public enum HammerState
    {
        None,
        Charge,
        Swing,
        Hammer,
        HammerEndAir,
        HammerEndGround,
        HammerEndRoll,
    }
}
