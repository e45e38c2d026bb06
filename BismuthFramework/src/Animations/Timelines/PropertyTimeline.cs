using System;
using Bismuth.Framework.Animations.EasingFunctions;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations.Timelines
{
    /// <summary>
    /// Moves a property of Target from From to To during EndTime - Duration .. EndTime: untouched
    /// before, To after. float, Vector2 and Color interpolate, int rounds, other values switch to
    /// To at the end.
    /// </summary>
    public abstract class PropertyTimeline<T> : IPropertyTimeline
    {
        private static readonly Func<T, T, float, T> Lerp = (Func<T, T, float, T>)CreateLerp();

        public T From { get; set; }

        public T To { get; set; }

        public string TargetName { get; set; }

        public INode Target { get; set; }

        public IEasingFunction EasingFunction { get; set; }

        public float Duration { get; set; }

        public float EndTime { get; set; }

        public void Update(float time)
        {
            float beginTime = EndTime - Duration;
            if (Target == null || time < beginTime)
                return;

            float amount = Duration > 0f ? Math.Min((time - beginTime) / Duration, 1f) : 1f;
            if (EasingFunction != null)
                amount = EasingFunction.Ease(amount, 0f, 1f);

            SetValue(Target, Lerp(From, To, amount));
        }

        /// <summary>
        /// Writes the value to the target's property.
        /// </summary>
        protected abstract void SetValue(INode target, T value);

        private static Delegate CreateLerp()
        {
            if (typeof(T) == typeof(float))
                return new Func<float, float, float, float>(MathHelper.Lerp);
            if (typeof(T) == typeof(Vector2))
                return new Func<Vector2, Vector2, float, Vector2>(Vector2.Lerp);
            if (typeof(T) == typeof(Color))
                return new Func<Color, Color, float, Color>(Color.Lerp);
            if (typeof(T) == typeof(int))
                return new Func<int, int, float, int>((from, to, amount) => (int)Math.Round(from + (to - from) * amount));
            return new Func<T, T, float, T>((from, to, amount) => amount >= 1f ? to : from);
        }
    }
}
