/*
 * Maps a 0..1 time onto a sine curve and scales the result into the from..to range;
 * PropertyTimeline passes 0 and 1 so the result reshapes its progress.
 */
using System;

namespace Bismuth.Framework.Animations.EasingFunctions
{
    /// <summary>
    /// Sine-shaped easing: slow start (EaseIn), slow end (EaseOut) or both (EaseInOut).
    /// </summary>
    public class SineEase : IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        public float Ease(float normalizedTime, float from, float to)
        {
            if (normalizedTime <= 0f)
                return from;
            if (normalizedTime >= 1f)
                return to;

            double t = normalizedTime;
            double amount;
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    amount = 1 - Math.Cos(t * Math.PI / 2);
                    break;
                case EasingMode.EaseOut:
                    amount = Math.Sin(t * Math.PI / 2);
                    break;
                default:
                    // Any mode other than EaseIn or EaseOut lands here; at t = 0.5, (1 - cos(π/2))
                    // / 2 = 0.5, so the midpoint stays put.
                    amount = (1 - Math.Cos(t * Math.PI)) / 2;
                    break;
            }
            return from + (to - from) * (float)amount;
        }
    }
}
