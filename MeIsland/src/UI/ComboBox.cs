/*
 * A UI element type with no behavior beyond UIElement's own.
 */
namespace MeIsland.UI
{
    public class ComboBox : UIElement
    {
    }
}
