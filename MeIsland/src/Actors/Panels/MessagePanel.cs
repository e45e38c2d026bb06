/*
 * Keeps a list of timed, coloured text messages. Update drops each one once its timer ticks, and
 * Draw stacks the rest in rows centred on a fixed horizontal point, each with a shadow.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors.Panels
{
    public class MessagePanel : Node, ISprite
    {
        private readonly MainGame _game;
        
        /// <summary>
        /// Order of insertion is also the drawing order from top to bottom.
        /// </summary>
        public List<Message> Messages = new List<Message>();
        private Color _fontShadow = new Color(0, 0, 0, 150);

        public MessagePanel(MainGame game)
        {
            _game = game;
        }

        public void AddMessage(string text, Color color)
        {
            // This overload gives each message a 5000 ms timer.
            Messages.Add(new Message()
            { 
                Text = text,
                Color = color,
                Timer = new Timer(5000, true)
            });
        }

        public void AddMessage(string text, Color color, int timer)
        {
            Messages.Add(new Message()
            {
                Text = text,
                Color = color,
                Timer = new Timer(timer, true)
            });
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < Messages.Count; i++)
            {
                Message message = Messages[i];

                if (message.Timer.Tick(gameTime))
                {
                    // Stepping i back keeps the message that slides into this slot from being
                    // skipped.
                    Messages.RemoveAt(i);
                    i--;
                }
            }
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            if (Messages.Count == 0)
                return;

            // Each row is centred on x 640 relative to the panel position; a 200-wide text starts
            // at 540.
            float x = 640f;
            
            for(int i = 0; i < Messages.Count; i++)
            {
                Message message = Messages[i];

                Vector2 textSize = Globals.Font.MeasureString(message.Text) * Globals.FontScale;
                // Rows sit 20 units apart, so the third message is drawn 40 below the panel
                // origin.
                Vector2 pos = Transform.Position + new Vector2(x - textSize.X * 0.5f, 20f * i);

                // The shadow is drawn first, one unit right and down, so the coloured text covers
                // it.
                spriteBatch.DrawString(Globals.Font, message.Text, pos + Vector2.One, _fontShadow, Globals.FontScale);
                spriteBatch.DrawString(Globals.Font, message.Text, pos, message.Color, Globals.FontScale);
            }
        }
    }
}
