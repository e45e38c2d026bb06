using System.Collections.Generic;
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// Binds the emitters of a tree to particle layers.
    /// </summary>
    public static class ParticleEmitterTree
    {
        /// <summary>
        /// Sets ParticleLayer of every ParticleEmitter under root (root included) whose
        /// ParticleLayerName is a key of particleLayers; others are left as they are.
        /// </summary>
        public static void Bind(INode root, IDictionary<string, IParticleLayer> particleLayers)
        {
            var emitter = root as ParticleEmitter;
            IParticleLayer layer;
            if (emitter != null && emitter.ParticleLayerName != null && particleLayers.TryGetValue(emitter.ParticleLayerName, out layer))
                emitter.ParticleLayer = layer;

            for (int i = 0; i < root.Children.Count; i++)
                Bind(root.Children[i], particleLayers);
        }
    }
}
