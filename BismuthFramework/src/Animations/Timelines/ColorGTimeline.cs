using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Animates one channel (0..1) of a Sprite's Color; other nodes are left alone.
    /// </summary>
    public class ColorGTimeline : PropertyTimeline<float>
    {
        protected override void SetValue(INode target, float value)
        {
            var sprite = target as Sprite;
            if (sprite != null)
            {
                var color = sprite.Color.ToVector4();
                color.Y = value;
                sprite.Color = new Color(color);
            }
        }
    }
}
