/*
 * Shakes the view vertically, the same way as the horizontal shake but writing to Y. A countdown
 * holds the amplitude, after which it decays to zero and the shake finishes.
 */
using System;

using Microsoft.Xna.Framework;

namespace MeIsland.Earthquakes
{
    public class EarthquakeY : IEarthquake
    {
        private Vector3 _translation;
        private float _timer;
        private float _amount;
        private float _duration;
        private float _speed = 0.03f;

        private bool _isFinished = true;
        public bool IsFinished { get { return _isFinished; } }


        public EarthquakeY(float amount)
        {
            _timer = 0f;
            _amount = amount;
            _isFinished = false;
        }

        public EarthquakeY(float amount, float duration, float speed)
        {
            _timer = 0f;
            _amount = amount;
            _isFinished = false;
            _duration = duration;
            _speed = speed;
        }

        public Matrix Matrix
        {
            get { return Matrix.CreateTranslation(_translation); }
        }

        public void Update(GameTime gameTime)
        {
            var time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (!_isFinished)
            {
                // With the default speed 0.03 and 16 ms frames, the phase advances 0.48 radians
                // per frame, about one full swing every 209 ms.
                _timer += _speed * time;

                if (_duration > 0)
                    _duration -= time;
                else
                    _amount -= 0.02f * time;

                // Truncating to int keeps the offset in whole pixels. Once the amount reaches zero
                // the flag is set and later updates do nothing.
                if (_amount > 0)
                    _translation.Y = (int)(Math.Sin(_timer) * _amount);
                else
                    _isFinished = true;
            }
        }
    }
}
