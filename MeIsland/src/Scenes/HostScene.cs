/*
 * Loads the host setup screen from a world asset and lets the player set the rules, then either go
 * back to the lobby or start hosting with the configured world id. LoadContent collects every UI
 * element, the rules menu, both buttons and the tooltip area once, and Update relies on those
 * fields. Each Update refreshes the mouse position, updates the tree, acts on button clicks and
 * shows the tooltip of the first hovered element. Draw renders the tree's sprites, then each
 * element's primitives, then the cursor on top.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MeIsland.Common;
using MeIsland.SceneTransitions;
using MeIsland.UI;
using MeIsland.Worlds;

namespace MeIsland.Scenes
{
    public class HostScene : Scene
    {
        private readonly List<UIElement> _uiElements = new List<UIElement>();
        private Vector2 _mousePosition;
        private RulesMenu _rulesMenu;
        private Button _backButton;
        private Button _hostButton;
        private TextArea _toolTipTextArea;

        public HostScene(MainGame game)
        {
            Game = game;
        }

        public MainGame Game { get; set; }

        public Bismuth.Framework.GameObjects.World World { get; private set; }

        public override void LoadContent()
        {
            World = Game.ContentManager.Load<Bismuth.Framework.GameObjects.World>("Worlds/Host");
            GameObjectTree.Initialize(World);

            // Every UIElement in the tree is gathered once into this list. FindMouseOver and Draw
            // both walk it in this same order.
            NodeTree.FindAll(World, _uiElements);

            _rulesMenu = NodeTree.Find<RulesMenu>(World);
            // Buttons and the tooltip area are found by name. Update reads these fields directly,
            // so the asset has to contain nodes with these names.
            _backButton = NodeTree.Find<Button>(World, "BackButton");
            _hostButton = NodeTree.Find<Button>(World, "HostButton");

            _toolTipTextArea = NodeTree.Find<TextArea>(World, "ToolTipTextArea");
        }

        public override void Update(GameTime gameTime)
        {
            var mouseState = Mouse.GetState();

            _mousePosition = MouseHelper.GetPosition(mouseState, Game.ResolutionManager);

            // The tree is updated before the buttons are checked, so the clicks read below come
            // after this frame's node updates.
            NodeTree.Update(World, gameTime);

            if (_backButton.IsClicked)
            {
                // Settings are saved before leaving the screen in either direction.
                _rulesMenu.SaveSettings();
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                Game.SceneManager.ChangeScene("LobbyScene", new FadeSceneTransition(Game));
            }
            if (_hostButton.IsClicked)
            {
                _rulesMenu.SaveSettings();
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                // The world id from the configuration is cast to a byte for Host.
                Game.Host((byte)Game.Configuration.Rules.WorldId);
            }

            var mouseOverElement = FindMouseOver();
            // When nothing is hovered, the tooltip text is set to null.
            _toolTipTextArea.Text = mouseOverElement == null ? null : mouseOverElement.ToolTip;
        }


        private UIElement FindMouseOver()
        {
            // If elements overlap, the one earliest in the list wins.
            for (int i = 0; i < _uiElements.Count; i++)
            {
                if (_uiElements[i].IsMouseOver)
                {
                    return _uiElements[i];
                }
            }
            return null;
        }
        public override void Draw(GameTime gameTime)
        {
            Game.PrimitiveBatch.TransformMatrix = Game.ResolutionManager.TransformMatrix;

            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);

            SpriteTree.Draw(World, Game.XnaSpriteBatch);

            Game.XnaSpriteBatch.End();

            // Element primitives are queued here and all flushed by the single Apply call below.
            for (int i = 0; i < _uiElements.Count; i++)
            {
                _uiElements[i].Draw(Game.PrimitiveBatch);
            }

            Game.PrimitiveBatch.Apply();

            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);

            // The cursor is drawn last so it sits above the UI. Texture pixel (4, 9) is placed on
            // the mouse position, at 0.75 scale.
            Game.XnaSpriteBatch.Draw(Game.Cursor, _mousePosition, null, Color.White, 0.0f, new Vector2(4.0f, 9.0f), 0.75f, SpriteEffects.None, 0.0f);

            Game.XnaSpriteBatch.End();
        }
    }
}
