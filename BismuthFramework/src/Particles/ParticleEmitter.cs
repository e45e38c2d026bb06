using System;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// Emits particles at its world position into ParticleLayer: a burst of MinCount..MaxCount on
    /// Emit, and EmitRate particles per second in Update while IsEnabled. Without a layer it emits
    /// nothing.
    /// </summary>
    public class ParticleEmitter : Node, IParticleEmitter
    {
        private float _emitDebt;

        public ParticleEmitter()
        {
            IsEnabled = true;
            MinCount = MaxCount = 1;
            MinLifeTime = MaxLifeTime = 1f;
            Scale = 1f;
            Color = Color.White;
        }

        public IParticleLayer ParticleLayer { get; set; }

        /// <summary>
        /// The layer ParticleEmitterTree.Bind assigns, by the layer's Name.
        /// </summary>
        public string ParticleLayerName { get; set; }

        /// <summary>
        /// Particles per second emitted by Update while IsEnabled.
        /// </summary>
        public float EmitRate { get; set; }

        public bool IsEnabled { get; set; }

        public int MinCount { get; set; }

        public int MaxCount { get; set; }

        public Vector2 MinVelocity { get; set; }

        public Vector2 MaxVelocity { get; set; }

        public Vector2 Gravity { get; set; }

        /// <summary>
        /// Life of a particle in seconds, random between MinLifeTime and MaxLifeTime.
        /// </summary>
        public float MinLifeTime { get; set; }

        public float MaxLifeTime { get; set; }

        public float Scale { get; set; }

        public Color Color { get; set; }

        public Texture2D Texture { get; set; }

        public void Emit()
        {
            int count = RandomHelper.Next(MinCount, Math.Max(MinCount, MaxCount) + 1);
            for (int i = 0; i < count; i++)
                EmitParticle();
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsEnabled || EmitRate <= 0f)
            {
                _emitDebt = 0f;
                return;
            }

            _emitDebt += (float)gameTime.ElapsedGameTime.TotalSeconds * EmitRate;
            for (; _emitDebt >= 1f; _emitDebt -= 1f)
                EmitParticle();
        }

        private void EmitParticle()
        {
            if (ParticleLayer == null || ParticleLayer.ParticleSystem == null)
                return;

            var particle = ParticleLayer.ParticleSystem.Add();
            particle.Position = Transform.WorldPosition;
            particle.Velocity = RandomHelper.Next(MinVelocity, MaxVelocity);
            particle.Acceleration = Gravity;
            particle.LifeTime = RandomHelper.Next(MinLifeTime, MaxLifeTime);
            particle.Scale = Scale;
            particle.Color = Color;
            particle.Texture = Texture;
        }
    }
}
