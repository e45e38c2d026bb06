/*
 * Counts down a TimeSpan each frame, never going below zero, and draws it centred on the panel,
 * with an optional prefix, as minutes and seconds. Below BeepTime seconds the text turns red and a
 * beep plays each time the countdown crosses a whole second.
 */
using System;
using Bismuth.Framework;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors.Panels
{
    public class TimePanel : Node, ISprite
    {
        private readonly MainGame _game;
        /// <summary>
        /// Whole-seconds component seen last frame, used to detect a crossing into a lower second.
        /// </summary>
        private int _previousSeconds;
        private readonly Color _fontShadow = new Color(0, 0, 0, 150);

        public TimePanel(MainGame game)
        {
            _game = game;
            // The escaped colon makes 95 seconds show as 01:35.
            Format = "mm\\:ss";
        }

        private TimeSpan _timer { get; set; }

        public string Format { get; set; }

        public string Text { get; set; }

        public int BeepTime { get; set; }

        public TimeSpan Timer
        {
            get { return _timer; }
            set
            {
                _timer = value;
                // Syncing the previous seconds here keeps a freshly set value from beeping at
                // once; at 3.5 s, 3.48 is not below 3.
                _previousSeconds = _timer.Seconds;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_timer.Ticks > 0)
                 _timer -= gameTime.ElapsedGameTime;

            // Clamps a frame that overshoots so the display stops at 00:00.
            if (_timer.Ticks < 0)
                _timer = TimeSpan.Zero;

            // With BeepTime 5, going from 5.01 to 4.99 beeps because 4.99 is below the stored 5.
            // The next frame stores 4, so it beeps again only below 4. At zero, 0 is not below 0,
            // so it stays silent.
            if (_timer.TotalSeconds < BeepTime && _timer.TotalSeconds < _previousSeconds)
            {
                MainGame.Instance.SoundManager.PlayCue("Beep");
            }

            _previousSeconds = _timer.Seconds;
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            // Text size follows the node's own scale as well as the global font scale.
            var scale = Globals.FontScale * this.Transform.Scale;

            string str = _timer.ToString(Format);

            if (Text != null)
                str = Text + str;

            var textSize = Globals.Font.MeasureString(str) * scale;

            var pos = Transform.Position;
            // Centres the text horizontally on the node position.
            pos.X = pos.X - (textSize.X * 0.5f);

            Color color = _timer.TotalSeconds < BeepTime ? Color.Red : Color.White;
            
            spriteBatch.DrawString(Globals.Font, str, pos + Vector2.One, _fontShadow, scale);
            spriteBatch.DrawString(Globals.Font, str, pos, color, scale);
        }
    }
}
