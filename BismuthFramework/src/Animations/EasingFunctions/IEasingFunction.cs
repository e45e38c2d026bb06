namespace Bismuth.Framework.Animations.EasingFunctions
{
    /// <summary>
    /// An easing curve from one value to another.
    /// </summary>
    public interface IEasingFunction
    {
        EasingMode EasingMode { get; set; }

        /// <summary>
        /// The value between from and to at normalizedTime (clamped to 0..1).
        /// </summary>
        float Ease(float normalizedTime, float from, float to);
    }
}
