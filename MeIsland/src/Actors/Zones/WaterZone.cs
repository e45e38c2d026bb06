/*
 * Zone whose environment is set to damping 0.95 and a maximum velocity of 100.
 */
namespace MeIsland.Actors.Zones
{
    public class WaterZone : Zone
    {
        public WaterZone()
        {
            Environment = new EnvironmentInfo
                          {
                              Damping = 0.95f,
                              MaxVelocity = 100
                          };
        }
    }
}
