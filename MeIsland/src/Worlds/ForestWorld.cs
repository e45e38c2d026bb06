/*
 * Battle world that keeps the base setup and update and draws its whole sprite tree in one batch
 * with the camera transform.
 */
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Worlds
{
	public class ForestWorld : BattleWorld
	{
		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Draw(Vector2 cameraPosition, float cameraZoom, Matrix transform)
		{
			// Begin and End bracket the single tree draw.
			Game.SpriteBatch.Begin(transform);
			SpriteTree.Draw(this, Game.SpriteBatch);
			Game.SpriteBatch.End();
		}
	}
}
