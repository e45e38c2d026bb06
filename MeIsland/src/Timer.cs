/*
 * Counts game time in milliseconds and reports when more than Interval has passed, optionally
 * restarting from zero.
 */
using Microsoft.Xna.Framework;

namespace MeIsland
{
    public class Timer
    {
        private int _interval = 1000;
        private bool _autoReset;
        private double _elapsedTime;

        public Timer(int interval, bool autoReset = true)
        {
            _interval = interval;
            _autoReset = autoReset;
        }

        public bool AutoReset
        {
            get { return _autoReset; }
            set { _autoReset = value; }
        }

        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public double ElapsedTime
        {
            get { return _elapsedTime; }
            set { _elapsedTime = value; }
        }

        public bool HasElapsed
        {
            get { return _elapsedTime > _interval; }
        }

        public void Reset()
        {
            _elapsedTime = 0d;
        }

        /// <summary>
        /// Time is added only on ticks that do not fire. With Interval 100 and 16 ms frames, the
        /// eighth call sees 112 and returns true. Auto-reset then discards the 12 ms overshoot;
        /// without it, every later call returns true until Reset.
        /// </summary>
        public bool Tick(GameTime gameTime)
        {
            if (HasElapsed)
            {
                if (_autoReset)
                    Reset();

                return true;
            }
            else
                _elapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            return false;
        }
    }
}
