/*
 * Plays the intro animation over a loaded node tree with a jingle, then moves to the title scene
 * with a fade. LoadContent binds the animation to the root and starts it. Update advances it,
 * starts the jingle once and checks whether to leave, and Draw renders the tree's sprites.
 */
using Bismuth.Framework.Animations;
using Bismuth.Framework.Audio;
using Bismuth.Framework.Input;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.SceneTransitions;

namespace MeIsland.Scenes
{
    public class IntroScene : Scene
    {
        private readonly MainGame _game;
        private INode _root;
        private IAnimation _animation;
        /// <summary>
        /// Set on the first Update so the jingle starts only once.
        /// </summary>
        private bool _isJinglePlaying;

        public IntroScene(MainGame game)
        {
            _game = game;
        }

        public override void LoadContent()
        {
            _root = _game.ContentManager.Load<INode>("Worlds/Intro");

            _animation = _game.ContentManager.Load<IAnimation>("Animations/Intro");
            // Binding to the loaded root before Play lets the animation drive those nodes.
            _animation.Bind(_root);
            _animation.Play();
        }

        public override void Update(GameTime gameTime)
        {
            _animation.Update(gameTime);

            if (!_isJinglePlaying)
            {
                _isJinglePlaying = true;
                MusicNames.Play("BismuthJingle");
            }

            var keyboardState = Keyboard.GetState();
            var mouseState = Mouse.GetState();
            // Mouse buttons must be newly pressed, but any key that is down counts. The scene also
            // leaves once the animation has stopped.
            if (mouseState.IsButtonPressedOnce(MouseButtons.Left) ||
                mouseState.IsButtonPressedOnce(MouseButtons.Right) ||
                keyboardState.GetPressedKeys().Length > 0 ||
                _animation.State == AnimationState.Stopped)
            {
                // The title song replaces the jingle before the scene change starts.
                MusicNames.Play("song001");
                _game.SceneManager.ChangeScene("TitleScene", new FadeSceneTransition(_game));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            _game.XnaSpriteBatch.Begin(_game.ResolutionManager.TransformMatrix);
            SpriteTree.Draw(_root, _game.XnaSpriteBatch);
            _game.XnaSpriteBatch.End();
        }
    }
}
