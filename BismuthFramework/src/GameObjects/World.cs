using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.GameObjects
{
    /// <summary>
    /// Root node of a loaded level or menu.
    /// </summary>
    public class World : Node
    {
    }
}
