/*
 * Sprite with a time-driven wobble. Update adds elapsed milliseconds to ElapsedTime. Draw uses the
 * base sprite drawing for an XnaSpriteBatch; for any other batch it applies a shear and
 * vertical-scale matrix in the sprite's local space, before the world matrix.
 */
using System;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace MeIsland.Animations
{
    public class AnimatedSprite : Sprite
    {
        private float _elapsedTime;

        public float ElapsedTime
        {
            get { return _elapsedTime; }
            set { _elapsedTime = value; }
        }

        public override void Update(GameTime gameTime)
        {
            _elapsedTime += (float) gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        public override void Draw(ISpriteBatch spriteBatch)
        {
            if (Texture != null)
            {
                if (spriteBatch is XnaSpriteBatch)
                {
                    base.Draw(spriteBatch);
                }
                else
                {
                    // Time runs at 0.002 radians per ms, which is one cycle in about 3142 ms. x
                    // shears by up to ±0.1, and y scales between 1 and 1.05.
                    float time = _elapsedTime*0.002f;
                    float x = (float) Math.Sin(time)*0.1f;
                    float y = 1 + ((float) Math.Cos(time) + 1)*0.5f*0.05f;

                    var matrix = new Matrix(1, 0, 0, 0,
                                            x, y, 0, 0,
                                            0, 0, 1, 0,
                                            0, 0, 0, 1);

                    spriteBatch.Draw(Texture, matrix*Transform.WorldMatrix, Rectangle, Color*Transform.WorldOpacity, Origin, 0);
                }
            }
        }
    }
}
