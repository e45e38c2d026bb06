/*
 * Title-menu button that switches between two child sprites, named Unselected and Selected. After
 * the base Update works out hover, Selected shows while the button is hovered or selected, and
 * Unselected shows otherwise.
 */
using Microsoft.Xna.Framework;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.UI;

namespace MeIsland.Scenes
{
    public class TitleButton : Button
    {
        private Sprite _unselected;
        private Sprite _selected;

        public override void Initialize()
        {
            base.Initialize();

            _unselected = this.Find<Sprite>("Unselected");
            _selected = this.Find<Sprite>("Selected");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // If Button's Initialize picked this sprite, base Update has already tinted it, and
            // this line undoes that tint each frame.
            _unselected.Color = Color.White;

            var isVisible = IsMouseOver || IsSelected;
            _selected.IsVisible = isVisible;
            _unselected.IsVisible = !isVisible;
        }
    }
}
