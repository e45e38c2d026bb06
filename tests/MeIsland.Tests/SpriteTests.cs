/*
 * Checks scene-graph draw order and sprite bounds: a probe that is both sprite and primitive logs
 * its name on each draw, and the trees are drawn with null batches.
 */
using System.Collections.Generic;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    public class SpriteTests
    {
        private class Probe : Node, ISprite, IPrimitive
        {
            /// <summary>
            /// Static, so every probe in a tree writes to one list; it is cleared before each draw.
            /// </summary>
            public static readonly List<string> Log = new List<string>();

            public void Draw(ISpriteBatch spriteBatch)
            {
                Log.Add(Name);
            }

            public void Draw(PrimitiveBatch primitiveBatch)
            {
                Log.Add("p" + Name);
            }
        }

        /// <summary>
        /// Children follow two optional parameters, so callers passing children must also give
        /// zIndex and visible.
        /// </summary>
        private static Probe P(string name, int zIndex = 0, bool visible = true, params INode[] children)
        {
            var probe = new Probe { Name = name, ZIndex = zIndex, IsVisible = visible };
            probe.Children.AddRange(children);
            return probe;
        }

        [Fact]
        public void TreesDrawParentsFirstSiblingsByZIndexAndSkipInvisibleSubtrees()
        {
            var root = P("root", 0, true,
                         P("a", 2, true, P("a1")),
                         P("b", -1, false, P("b1")),
                         new Node { Children = { P("c", 1), P("d", 1) } },
                         P("e", 2));

            Probe.Log.Clear();
            SpriteTree.Draw(root, null);
            // b (ZIndex -1) is invisible, so b1 is skipped; the plain node's c and d come before a
            // and e, which tie at 2 and keep insertion order.
            Assert.Equal(new[] { "root", "c", "d", "a", "a1", "e" }, Probe.Log);

            // Primitives keep tree order and skip invisible subtrees too.
            Probe.Log.Clear();
            PrimitiveTree.Draw(root, null);
            // No ZIndex sorting here; the plain node logs nothing, but its children still draw.
            Assert.Equal(new[] { "proot", "pa", "pa1", "pc", "pd", "pe" }, Probe.Log);
        }

        [Fact]
        public void SpriteBoundsMatchTheMouseTestOfButton()
        {
            var parent = new Node { Transform = { Position = new Vector2(100, 50), Scale = 2f, } };
            var sprite = new Sprite { Rectangle = new Rectangle(8, 8, 10, 20), Origin = new Vector2(5, 10) };
            parent.Children.Add(sprite);

            var bounds = sprite.GetBounds();
            // Bounds run from minus the origin to size minus origin: (-5,-10) to (10-5, 20-10).
            Assert.Equal(new Vector2(-5, -10), bounds.Min);
            Assert.Equal(new Vector2(5, 10), bounds.Max);

            // Button.ComputeIsMouseOver: world point through the inverse world matrix, then GetBounds().Contains.
            var inverse = Matrix.Invert(sprite.Transform.WorldMatrix);
            // With the parent at (100,50) and scale 2, (109,69) maps to (4.5,9.5), inside;
            // (112,50) maps to (6,0), past Max.X.
            Assert.True(bounds.Contains(Vector2.Transform(new Vector2(109, 69), inverse)));
            Assert.False(bounds.Contains(Vector2.Transform(new Vector2(112, 50), inverse)));
        }
    }
}
