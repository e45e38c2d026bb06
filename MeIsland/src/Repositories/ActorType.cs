/*
 * Byte-backed list of every actor kind, numbered by position: None = 0, Caveman = 1, BigIsland =
 * 22. INetworkActor exposes a Type of this enum.
 */
namespace MeIsland.Repositories
{
    public enum ActorType : byte
    {
        None,
        Caveman,
        Dax,
        TropicalIsland,
        LavaIsland,
        NightIsland,
        TreeRaft,
        SwampRaft,
        SportIsland,
        BalancedRocks,
        Boulder,
        LavaBoulder,
        Acorn,
        Ruby,
        Bee,
        Bat,
        Mosquito,
        TinyMosquito,
        Dragonfly,
        Grasshopper,
        RockBall,
        Boomerang,
        BigIsland,
    }
}
