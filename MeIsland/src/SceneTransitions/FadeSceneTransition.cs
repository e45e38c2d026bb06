/*
 * Fades to black and back while handing over from one scene to the next. Begin must run first: it
 * stores both scenes and resets the countdown. Each Update lowers the counter by one per call
 * rather than by elapsed time, and it updates only the next scene. Draw shows the current scene
 * for the first half and the next scene for the second half. Over either one it lays a full-screen
 * black rectangle whose opacity follows a sine of the remaining count.
 */
using System;
using Microsoft.Xna.Framework;
using Bismuth.Framework;
using Bismuth.Framework.Scenes;
using MeIsland.Helpers;
using Bismuth.Framework.Primitives;

namespace MeIsland.SceneTransitions
{
    public class FadeSceneTransition : ISceneTransition
    {
        private readonly MainGame _game;

        private Scene _currentScene;
        private Scene _nextScene;

        private float _sceneChangeCounter;

        private Color _color = Color.Black;
        /// <summary>
        /// Length of the transition, counted in Update calls rather than seconds. Begin starts the
        /// counter from this value.
        /// </summary>
        private float _sceneChangeTime = 50;

        public bool IsFinished { get; private set; }

        public FadeSceneTransition(MainGame game)
        {
            _game = game;
        }

        public void Begin(Scene currentScene, Scene nextScene)
        {
            IsFinished = false;

            _sceneChangeCounter = _sceneChangeTime;

            _currentScene = currentScene;
            _nextScene = nextScene;
        }

        public void Update(GameTime gameTime)
        {
            _sceneChangeCounter--;

            // With 50, IsFinished becomes true on the 51st Update, when the counter reaches -1.
            if (_sceneChangeCounter < 0)
            {
                IsFinished = true;
            }

            _nextScene.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            // With 50, counter values above 25 draw the old scene and values of 25 or below draw
            // the new one.
            var half = _sceneChangeTime / 2;

            if (_sceneChangeCounter > half)
            {
                _currentScene.Draw(gameTime);
            }
            else
            {
                _nextScene.Draw(gameTime);
            }

            const int w = 1280;
            const int h = 800;

            // The opacity is sin(pi*counter/50): 0 at the start, 1 at counter 25 where the scenes
            // swap, and back to 0 at counter 0. The swap therefore happens under a fully opaque
            // cover.
            var percent = (float)Math.Sin(MathHelper.Pi * _sceneChangeCounter / _sceneChangeTime);

            _game.XnaSpriteBatch.Begin(_game.ResolutionManager.TransformMatrix);
            _game.XnaSpriteBatch.Draw(Texture2DHelper.WhitePixel, new Rectangle(0, 0, w, h), _color * percent);
            _game.XnaSpriteBatch.End();
        }
    }
}
