namespace Bismuth.Framework.Animations.EasingFunctions
{
    /// <summary>
    /// Which end of the span an easing curve slows.
    /// </summary>
    public enum EasingMode
    {
        EaseIn,
        EaseOut,
        EaseInOut
    }
}
