/*
 * Club attack phases, numbered from None = 0 through Swing = 2.
 */
namespace MeIsland.Actors.Weapons
{
    public enum ClubState
    {
        None,
        Charge,
        Swing,
    }
}
