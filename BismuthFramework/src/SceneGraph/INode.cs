using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.SceneGraph
{
    /// <summary>
    /// A node of the scene graph: a name, a local transform, visibility, draw order and child nodes.
    /// </summary>
    public interface INode
    {
        string Name { get; set; }

        INode Parent { get; }

        List<INode> Children { get; }

        Transform Transform { get; }

        bool IsVisible { get; set; }

        int ZIndex { get; set; }

        void Initialize();

        void Update(GameTime gameTime);

        INode Clone();
    }
}
