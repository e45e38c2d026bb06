/*
 * Draws a score as digit sprites. LoadContent takes ten digit frames from the ScoreBoard sheet,
 * chosen by the node's name suffix. Draw caps the value at 99 and draws one digit, or two digits
 * side by side, centred on this node's world transform.
 */
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class ScoreCounter : Node, ISprite, ILoadContent
    {
        public int Value { get; set; }

        public SpriteFrame[] Frames { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            var assetFrames = contentManager.Load<SpriteFrame[]>("SpriteSheets/ScoreBoard");

            if (Name.EndsWith("Blue"))
            {
                // A name ending in "Blue" takes frames 21 to 30 and one ending in "Orange" takes
                // frames 11 to 20. Any other name leaves Frames as it was.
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
            if (value > 99) value = 99;

            if (value < 10)
            {
                // A single digit is drawn centred on its own frame.
                var frame = Frames[value];
                var origin = new Vector2(frame.Rectangle.Width, frame.Rectangle.Height)*0.5f;

                spriteBatch.Draw(frame.Texture, Transform.WorldMatrix, frame.Rectangle, Color.White, origin, 0f);
            }
            else
            {
                var tens = value/10;
                var ones = value - tens*10;
                var tensFrame = Frames[tens];
                var onesFrame = Frames[ones];

                // The origins centre the digit pair. For 47 with frame widths 20 and 16, w is 18:
                // the tens digit spans -18 to 2 and the ones digit, with origin x -2, spans 2 to
                // 18.
                var w = (tensFrame.Rectangle.Width + onesFrame.Rectangle.Width)*0.5f;
                var tensOrigin = new Vector2(w, tensFrame.Rectangle.Height*0.5f);
                var onesOrigin = new Vector2(w - tensFrame.Rectangle.Width, onesFrame.Rectangle.Height*0.5f);

                spriteBatch.Draw(tensFrame.Texture, Transform.WorldMatrix, tensFrame.Rectangle, Color.White, tensOrigin, 0f);
                spriteBatch.Draw(onesFrame.Texture, Transform.WorldMatrix, onesFrame.Rectangle, Color.White, onesOrigin, 0f);
            }
        }
    }
}
