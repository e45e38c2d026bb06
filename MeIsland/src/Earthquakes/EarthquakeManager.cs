/*
 * Keeps the active shake effects and combines them into one matrix by multiplying each effect's
 * matrix in push order; with no effects active the result is the identity.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MeIsland.Earthquakes
{
    public class EarthquakeManager
    {
        private List<IEarthquake> _pushed = new List<IEarthquake>();

        public Matrix Matrix
        {
            get
            {
                Matrix result = Matrix.Identity;
                for (int i = 0; i < _pushed.Count; i++)
                {
                    result *= _pushed[i].Matrix;
                }
                return result;
            }
        }

        public void Push(IEarthquake earthquake)
        {
            _pushed.Add(earthquake);
        }

        public void Update(GameTime gameTime)
        {
            // Walking backwards lets RemoveAt drop finished effects without skipping the next one,
            // and a finished effect gets no further Update.
            for (int i = _pushed.Count - 1; i >= 0; i--)
            {
                if (_pushed[i].IsFinished)
                    _pushed.RemoveAt(i);
                else
                    _pushed[i].Update(gameTime);
            }
        }
    }
}
