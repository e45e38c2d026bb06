using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Scenes
{
    /// <summary>
    /// Runs in place of the scenes while the scene changes: it updates and draws the two scenes
    /// itself until IsFinished, after which the next scene is current.
    /// </summary>
    public interface ISceneTransition
    {
        bool IsFinished { get; }

        void Begin(Scene currentScene, Scene nextScene);
        void Update(GameTime gameTime);
        void Draw(GameTime gameTime);
    }
}
