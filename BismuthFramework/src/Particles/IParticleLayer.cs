using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// A node holding the particles that emitters bound to it emit.
    /// </summary>
    public interface IParticleLayer : INode
    {
        ParticleSystem ParticleSystem { get; }
    }
}
