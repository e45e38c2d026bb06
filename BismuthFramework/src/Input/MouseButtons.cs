/*
 * The two mouse buttons that the MouseStateExtensions helpers test.
 */
namespace Bismuth.Framework.Input
{
    public enum MouseButtons
    {
        Left,
        Right
    }
}
