/*
 * Reuses the island world's splash and animation behaviour but draws both the background and the
 * foreground through Game.SpriteBatch. Its node fields hide the base class's private ones, so
 * Initialize looks the nodes up again after the base call.
 */
namespace MeIsland.Worlds
{
    using MeIsland.Liquids;
    using Microsoft.Xna.Framework;
	using Bismuth.Framework.SceneGraph;
    using Bismuth.Framework.Sprites;

    public class SwampWorld : IslandWorld
    {
		INode _background;
		INode _foreground;
		IWaterNode _water;

		public override void Initialize()
		{
			base.Initialize();

			_background = NodeTree.Find(this, "Background");
			_foreground = NodeTree.Find(this, "Foreground");
			_water = NodeTree.Find<IWaterNode>(this, "Water");
		}

		public override void Draw (Vector2 cameraPosition, float cameraZoom, Matrix transform)
		{
			Game.SpriteBatch.Begin(transform);
			SpriteTree.Draw(_background, Game.SpriteBatch);
			Game.SpriteBatch.End();

			_water.DrawBack (cameraPosition, cameraZoom);

			Game.SpriteBatch.Begin(transform);
			SpriteTree.Draw(_foreground, Game.SpriteBatch);
			Game.SpriteBatch.End();

			_water.DrawFront (cameraPosition, cameraZoom);
        }
    }
}
