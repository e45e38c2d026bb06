using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// A node that emits particles into a particle layer.
    /// </summary>
    public interface IParticleEmitter : INode
    {
        float EmitRate { get; }

        bool IsEnabled { get; set; }

        void Emit();
    }
}
