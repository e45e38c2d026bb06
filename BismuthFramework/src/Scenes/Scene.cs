using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Scenes
{
    /// <summary>
    /// A screen of the game. The game calls LoadContent/Initialize; SceneManager calls Update/Draw
    /// while the scene is current (a transition decides itself what it updates and draws).
    /// </summary>
    public abstract class Scene
    {
        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }
}
