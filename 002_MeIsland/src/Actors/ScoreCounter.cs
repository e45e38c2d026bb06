using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    /// <summary>
    /// Draws a score of up to two digits, centred on this node, using frames picked by team from
    /// the sheet.
    /// </summary>
    public class ScoreCounter : Node, ISprite, ILoadContent
    {
        public int Value { get; set; }

        public SpriteFrame[] Frames { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            var assetFrames = contentManager.Load<SpriteFrame[]>("SpriteSheets/ScoreBoard");

            if (Name.EndsWith("Blue"))
            {
                // Blue digits are frames 21 to 30 and orange digits are frames 11 to 20, each
                // holding the digits 0 to 9 in order.
                Frames = assetFrames.Skip(21).Take(10).ToArray();
            }
            if (Name.EndsWith("Orange"))
            {
                Frames = assetFrames.Skip(11).Take(10).ToArray();
            }
        }
        
        public void Draw(ISpriteBatch spriteBatch)
        {
            var value = Value;
            // Values are clamped to 99, so larger scores show as 99; a negative value would index
            // outside the frames.
            if (value > 99) value = 99;

            if (value < 10)
            {
                var f0 = Frames[value];
                var o0 = new Vector2(f0.Rectangle.Width, f0.Rectangle.Height)*0.5f;

                spriteBatch.Draw(f0.Texture, Transform.WorldMatrix, f0.Rectangle, Color.White, o0, 0f);
            }
            else
            {
                var n0 = value/10;
                var n1 = value - n0*10;
                var f0 = Frames[n0];
                var f1 = Frames[n1];

                // Both digits are centred as a pair: for widths 20 and 30, the first is drawn from
                // x = -25 and the second from x = -5.
                var w = (f0.Rectangle.Width + f1.Rectangle.Width)*0.5f;
                var o0 = new Vector2(w, f0.Rectangle.Height*0.5f);
                var o1 = new Vector2(w - f0.Rectangle.Width, f1.Rectangle.Height*0.5f);

                spriteBatch.Draw(f0.Texture, Transform.WorldMatrix, f0.Rectangle, Color.White, o0, 0f);
                spriteBatch.Draw(f1.Texture, Transform.WorldMatrix, f1.Rectangle, Color.White, o1, 0f);
            }
        }
    }
}
