/*
 * Holds the text, colour and lifetime timer of a panel message.
 */
using Microsoft.Xna.Framework;

namespace MeIsland.Actors.Panels
{
    public class Message
    {
        public Timer Timer;
        public Color Color;
        public string Text;
    }
}
