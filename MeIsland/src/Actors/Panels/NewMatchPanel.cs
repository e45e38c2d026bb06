/*
 * A panel that announces the next match. Show records the next world id, arms a countdown and
 * restarts the 400 ms slide-in timer. Update ticks both timers. Draw eases a translucent black box
 * in from the right, places the countdown text inside it, and draws the next world's preview
 * below. IsReady turns true once the countdown armed by Show reaches zero.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Animations.EasingFunctions;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Helpers;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Actors.Panels
{
    public class NewMatchPanel : Node, ISprite
    {
        private readonly MainGame _game;
        private readonly IEasingFunction _ease = new SineEase();
        /// <summary>
        /// This timer measures the slide-in animation, which runs over 400 ms.
        /// </summary>
        private readonly Timer _easeTimer = new Timer(400, false);
        private readonly TimePanel _timePanel;

        private bool _newMatch;
        private byte _nextWorldId;

        public NewMatchPanel(MainGame game)
        {
            _game = game;

            _timePanel = new TimePanel(game)
                             {
                                 Transform =
                                     {
                                         Position =
                                             new Vector2(1425f, 100f)
                                     },
                                 BeepTime = 4,
                                 Format = "ss",
                                 Text = "New match in "
                             };

            _ease.EasingMode = EasingMode.EaseOut;
            IsVisible = false;
        }

        public bool IsReady
        {
            get
            {
                // Only Show sets _newMatch, and nothing in this class clears it. After a countdown
                // ends, IsReady therefore stays true until Show arms a new timer.
                return _newMatch && _timePanel.Timer.Ticks == 0L;
            }
        }

        public void Show(byte worldId, int seconds)
        {
            _easeTimer.Reset();
            _nextWorldId = worldId;
            // The timer gets one second more than requested, so Show(id, 5) sets 6 seconds.
            _timePanel.Timer = System.TimeSpan.FromSeconds(seconds + 1);
            _newMatch = true;
            IsVisible = true;
        }

        public override void Update(GameTime gameTime)
        {
            _easeTimer.Tick(gameTime);
            _timePanel.Update(gameTime);
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            // The x position comes from easing the fraction of the 400 ms timer that has elapsed,
            // then adding 145, which is half the 290-wide box.
            var p = new Vector2(this._ease.Ease((float)this._easeTimer.ElapsedTime / this._easeTimer.Interval, 1280f, 990f) + 145f, 100f);

            // With origin x 0.5 and scale 290 by 200 on a single white pixel, the box is centred
            // on p.X and extends 200 down from p.Y.
            spriteBatch.Draw(Texture2DHelper.WhitePixel, p, null, Color.Black * 0.7f, 0f, new Vector2(0.5f, 0f), new Vector2(290f, 200f), SpriteEffects.None, 0f);

            p.Y += 6;
            this._timePanel.Transform.Position = p;
            this._timePanel.Draw(spriteBatch);

            // The preview sits 96 below the text, scaled to 0.5625 of its height.
            p.Y += 96f;

            WorldInfo info = _game.WorldRepository.Get(this._nextWorldId);
            spriteBatch.Draw(info.Preview, p, null, Color.White, 0f, new Vector2(128, 128), new Vector2(1f, 0.5625f), SpriteEffects.None, 0f);
        }
    }
}
