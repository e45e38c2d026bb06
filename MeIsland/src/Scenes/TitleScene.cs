/*
 * Runs the title screen: a zoomed BattleWorld in the background, a foreground tree with animated
 * menu buttons, and AI cavemen playing in the world behind the menu. LoadContent must run before
 * Update or Draw. It loads the world and foreground, finds the buttons by name, starts the
 * foreground animation and attaches TitleRules to a DummyGame. Each Update reads the mouse and
 * advances the animation, world and foreground. It then handles button clicks with sounds and
 * scene changes, and runs one rules step between the network game's Begin and End. Finally it
 * updates each AI and adds one AI per timer tick until four exist.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using MeIsland.AI;
using MeIsland.Net;
using MeIsland.Rules;
using MeIsland.SceneTransitions;
using MeIsland.Worlds;
using MeIsland.Common;
using MeIsland.UI;

namespace MeIsland.Scenes
{
    public class TitleScene : Scene
    {
        private readonly MainGame _game;
        private readonly NetworkGame _networkGame;
        private BattleWorld _world;
        private INode _foreground;
        private IAnimation _foregroundAnimation;
        /// <summary>
        /// World point the camera centres on. Together with _scale it drives both the parallax
        /// layers and GetZoomMatrix.
        /// </summary>
        private Vector2 _center = new Vector2(640, 180);
        /// <summary>
        /// GetZoomMatrix scales the world by 1/_scale, so 2 draws it at half size.
        /// </summary>
        private float _scale = 2.0f;
        private Vector2 _mousePosition;

        #region Buttons

        private Button _mePlayButton;
        private Button _optionsButton;
        private Button _whoMadeDisButton;
        private Button _meQuitButton;
        private Button _cavemanButton1;
        private Button _cavemanButton2;

        /// <summary>
        /// Filled from the foreground in LoadContent. Update uses this list only to play the hover
        /// sound.
        /// </summary>
        private readonly List<TitleButton> _buttons = new List<TitleButton>();
        private readonly List<CavemanAI> _aiPlayers = new List<CavemanAI>();
        /// <summary>
        /// Update adds one AI whenever Tick returns true.
        /// </summary>
        private readonly Timer _spawnTimer = new Timer(1000, true);

        #endregion

        public TitleScene(MainGame game)
        {
            _game = game;
            // Players added by AddAI join through this network game, and LoadContent sets its
            // GameRules.
            _networkGame = new DummyGame(game);
        }

        public override void LoadContent()
        {
            _world = _game.ContentManager.Load<BattleWorld>("Worlds/TitleWorld");
            _world.Game = _game;
            _world.Initialize();

            _foreground = _game.ContentManager.Load<INode>("Worlds/TitleForeground");
            GameObjectTree.Initialize(_foreground);

            _foreground.FindAll<TitleButton>(_buttons);

            // Update uses these six buttons without null checks, so the foreground asset must
            // contain nodes with exactly these names.
            _mePlayButton = _foreground.Find<Button>("MePlayButton");
            _optionsButton = _foreground.Find<Button>("OptionsButton");
            _whoMadeDisButton = _foreground.Find<Button>("WhoMadeDisButton");
            _meQuitButton = _foreground.Find<Button>("MeQuitButton");
            _cavemanButton1 = _foreground.Find<Button>("CavemanButton1");
            _cavemanButton2 = _foreground.Find<Button>("CavemanButton2");

            _foregroundAnimation = _game.ContentManager.Load<IAnimation>("Animations/TitleForeground");
            _foregroundAnimation.Bind(_foreground);
            _foregroundAnimation.Play();

            // TitleRules gets both the network game and the world. Its Update runs every frame
            // between Begin and End.
            _networkGame.GameRules = new TitleRules(_networkGame, _world);
        }

        public void AddAI()
        {
            // The argument is the current AI count plus 4, which gives 4, 5, 6 and 7 for the four
            // AIs that Update allows.
            var player = AIPlayerFactory.Create(_aiPlayers.Count + 4);

            _aiPlayers.Add(new CavemanAI(_world, player));

            player.HasJoined = true;
            _networkGame.Join(player);
        }

        public override void Update(GameTime gameTime)
        {
            var mouseState = Mouse.GetState();
            // Stored for Draw, which places the cursor at this point under the same resolution
            // transform as the foreground.
            _mousePosition = MouseHelper.GetPosition(mouseState, _game.ResolutionManager);

            _foregroundAnimation.Update(gameTime);
            NodeTree.Update(_world, gameTime);
            // The parallax layers are positioned from the centre of the world bounds, the camera
            // centre and the zoom.
            _world.UpdateParallaxLayers(_world.Bounds.Center(), _center, _scale);

            NodeTree.Update(_foreground, gameTime);
            for (var i = 0; i < _buttons.Count; i++)
            {
                // DidMouseEnter is true only on the frame the pointer moves onto an enabled
                // button, so the sound plays once per entry.
                if (_buttons[i].DidMouseEnter)
                {
                    MainGame.Instance.SoundManager.PlayCue("menu_move");
                }
            }

            // At most one of the four menu buttons is acted on per frame, checked in this order. A
            // click on options does nothing.
            if (_mePlayButton.IsClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                _game.SceneManager.ChangeScene("LobbyScene", new FadeSceneTransition(_game));
            }
            else if (_optionsButton.IsClicked)
            {

            }
            else if (_whoMadeDisButton.IsClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                _game.SceneManager.ChangeScene("CreditScene", new FadeSceneTransition(_game));
            }
            else if (_meQuitButton.IsClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                _game.Exit();
            }

            // The two caveman buttons are checked apart from the menu chain, so each can sound in
            // the same frame as a menu click.
            if (_cavemanButton1.IsClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_rwaarg");
            }

            if (_cavemanButton2.IsClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_ugaah");
            }

            _networkGame.Begin();
            _networkGame.GameRules.Update(gameTime);
            _networkGame.End();

            for (var i = 0; i < _aiPlayers.Count; i++)
            {
                _aiPlayers[i].Update(gameTime);
            }

            // The count is checked first, so once four AIs exist the timer is no longer ticked.
            if (_aiPlayers.Count < 4 && _spawnTimer.Tick(gameTime))
            {
                AddAI();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Only the world gets the zoom matrix. The foreground and cursor below use just the
            // resolution transform, so they stay unzoomed.
            _world.Draw(_center, _scale, GetZoomMatrix() * _game.ResolutionManager.TransformMatrix);

            _game.XnaSpriteBatch.Begin(_game.ResolutionManager.TransformMatrix);
            SpriteTree.Draw(_foreground, _game.XnaSpriteBatch);

            // Drawn last so it sits on top, at 0.75 scale, with origin (4,9) placed on the mouse
            // point.
            _game.XnaSpriteBatch.Draw(_game.Cursor, _mousePosition, null, Color.White, 0, new Vector2(4, 9), 0.75f, SpriteEffects.None, 0);

            _game.XnaSpriteBatch.End();
        }

        /// <summary>
        /// Moves _center to the origin, scales by 1/_scale, then moves the result to the middle of
        /// a 1280x720 frame. With (640,180) and 2, the world point (640,180) lands at (640,360),
        /// and a point 100 units to its right lands 50 units to the right.
        /// </summary>
        private Matrix GetZoomMatrix()
        {
            var center = new Vector2(1280, 720) * 0.5f;
            var scaleInverted = 1f / _scale;

            return
                Matrix.CreateTranslation(-_center.X, -_center.Y, 0) *
                Matrix.CreateScale(scaleInverted, scaleInverted, 1) *
                Matrix.CreateTranslation(center.X, center.Y, 0);
        }
    }
}
