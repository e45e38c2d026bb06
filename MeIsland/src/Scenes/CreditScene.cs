/*
 * Shows a credits screen and returns to the title scene, with a fade and a menu sound, as soon as
 * the left or right mouse button is clicked or any key is down. LoadContent must run before Draw,
 * because it sets the node tree that Draw renders. Update stores the mouse position that Draw uses
 * for the cursor.
 */
using Bismuth.Framework;
using Bismuth.Framework.Input;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Common;
using MeIsland.SceneTransitions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace MeIsland.Scenes
{
    public class CreditScene : Scene
    {
        private Vector2 _mousePosition;

        public MainGame Game { get; set; }

        public INode Root { get; private set; }

        public CreditScene(MainGame game)
        {
            Game = game;
        }

        public override void LoadContent()
        {
            Root = Game.ContentManager.Load<INode>("Worlds/Credit");
        }

        public override void Update(GameTime gameTime)
        {
            var keyboard = Keyboard.GetState();
            var mouse = Mouse.GetState();

            // Any key held in this frame counts, not only a new press.
            if (mouse.IsButtonPressedOnce(MouseButtons.Left) || mouse.IsButtonPressedOnce(MouseButtons.Right) ||
                keyboard.GetPressedKeys().Length > 0)
            {
                Game.SceneManager.ChangeScene("TitleScene", new FadeSceneTransition(Game));
                MainGame.Instance.SoundManager.PlayCue("menu_select");
            }

            // The cursor position is taken in virtual resolution space to match the scaled sprite
            // batch in Draw.
            _mousePosition = MouseHelper.GetPosition(mouse, Game.ResolutionManager);
        }

        public override void Draw(GameTime gameTime)
        {
            // The resolution transform scales both the credit tree and the cursor from virtual
            // coordinates to the screen.
            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);

            // The cursor is drawn after the tree so it stays on top.
            SpriteTree.Draw(Root, Game.XnaSpriteBatch);

            // The origin (4, 9) offsets the cursor texture so its tip sits on the mouse position.
            Game.XnaSpriteBatch.Draw(Game.Cursor, _mousePosition, null, Color.White, 0.0f, new Vector2(4, 9), 0.75f,
                                     SpriteEffects.None, 0);

            Game.XnaSpriteBatch.End();
        }
    }
}
