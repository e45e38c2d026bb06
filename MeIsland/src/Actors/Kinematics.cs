/*
 * Shared actor types: spawn modes, a byte-sized run direction, movement states, and two plain
 * float pairs, one for movement tuning (acceleration, top speed) and one for environment damping
 * and velocity limits.
 */
namespace MeIsland.Actors
{
    using Bismuth.Framework.SceneGraph;

    #region Common enums

    public enum SpawnMode { None, Once, EveryInterval }

    public enum RunDirection : byte { Left, Right }

    #endregion

    #region Movement

    public enum MovementState
    {
        Idle,
        Run,
        Jump,
        Stunned,
        Drowning,
        Stomp,
        Panic,
        Swimming
    }

    public struct MovementInfo
    {
        public float Acceleration;
        public float MaxSpeed;
    }

    #endregion

    #region Environment

    public struct EnvironmentInfo
    {
        public float Damping;
        public float MaxVelocity;
    }

    #endregion
}
