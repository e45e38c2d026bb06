using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates a Sprite's Color; other nodes are left alone.
    /// </summary>
    public class ColorTimeline : PropertyTimeline<Color>
    {
        protected override void SetValue(INode target, Color value)
        {
            var sprite = target as Sprite;
            if (sprite != null)
                sprite.Color = value;
        }
    }
}
