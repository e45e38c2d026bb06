/*
 * Text layout options: horizontal and vertical alignment, each with Justify, plus three wrapping
 * modes.
 */
namespace MeIsland.UI
{
    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum TextVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Justify
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap,
        WrapWithOverflow
    }
}
