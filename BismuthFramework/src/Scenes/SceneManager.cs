using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Scenes
{
    /// <summary>
    /// Named scenes and the current one. Removing a scene only drops its name: a current scene or
    /// one in a running transition keeps running until changed.
    /// </summary>
    public class SceneManager
    {
        private readonly Dictionary<string, Scene> _scenes = new Dictionary<string, Scene>();
        private ISceneTransition _transition;
        private Scene _nextScene;

        public Scene CurrentScene { get; private set; }

        /// <summary>
        /// Throws if the name is taken.
        /// </summary>
        public void AddScene(string name, Scene scene)
        {
            _scenes.Add(name, scene);
        }

        public void RemoveScene(string name)
        {
            _scenes.Remove(name);
        }

        /// <summary>
        /// Makes the scene current at once (ending any running transition).
        /// </summary>
        public void ChangeScene(string name)
        {
            Scene scene = _scenes[name];
            _transition = null;
            _nextScene = null;
            CurrentScene = scene;
        }

        /// <summary>
        /// Starts the transition from the current scene; the named scene is current once it is
        /// finished. A running transition is cut short: its target becomes the scene changed from.
        /// </summary>
        public void ChangeScene(string name, ISceneTransition transition)
        {
            Scene scene = _scenes[name];
            if (_transition != null)
                CurrentScene = _nextScene;
            _transition = null;
            _nextScene = null;

            if (CurrentScene == null)
            {
                CurrentScene = scene;
                return;
            }

            transition.Begin(CurrentScene, scene);
            _transition = transition;
            _nextScene = scene;
        }

        public void Update(GameTime gameTime)
        {
            ISceneTransition transition = _transition;
            if (transition == null)
            {
                if (CurrentScene != null)
                    CurrentScene.Update(gameTime);
                return;
            }

            transition.Update(gameTime);
            // A scene updated by the transition may have started another change meanwhile.
            if (transition == _transition && transition.IsFinished)
            {
                CurrentScene = _nextScene;
                _transition = null;
                _nextScene = null;
            }
        }

        public void Draw(GameTime gameTime)
        {
            if (_transition != null)
                _transition.Draw(gameTime);
            else if (CurrentScene != null)
                CurrentScene.Draw(gameTime);
        }
    }
}
