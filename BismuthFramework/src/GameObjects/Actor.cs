using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.GameObjects
{
    /// <summary>
    /// A game object node that can be switched on and off.
    /// </summary>
    public class Actor : Node
    {
        public Actor()
        {
            IsActive = true;
        }

        public bool IsActive { get; set; }
    }
}
