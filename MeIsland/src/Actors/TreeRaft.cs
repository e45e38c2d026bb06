using MeIsland.Physics.VerletIntegration;

namespace MeIsland.Actors
{
    /// <summary>
    /// Verlet-based actor with no behaviour beyond its base class.
    /// </summary>
    public class TreeRaft : VerletBasedActor
    {
    }
}
