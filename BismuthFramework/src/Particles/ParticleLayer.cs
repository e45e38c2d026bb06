/*
 * A scene node that advances its particle system each update by the elapsed seconds and draws it
 * when drawn as a sprite. Emitters reach the same system through IParticleLayer.
 */
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// Updates and draws its particle system; emitters find it by Name.
    /// </summary>
    public class ParticleLayer : Node, IParticleLayer, ISprite
    {
        public ParticleLayer()
        {
            ParticleSystem = new ParticleSystem();
        }

        public ParticleSystem ParticleSystem { get; private set; }

        public override void Update(GameTime gameTime)
        {
            // The game time is converted to float seconds, the unit that particle ages and
            // lifetimes use.
            ParticleSystem.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            // Particles hold world positions and are drawn under whatever transform the batch
            // currently has.
            ParticleSystem.Draw(spriteBatch);
        }
    }
}
