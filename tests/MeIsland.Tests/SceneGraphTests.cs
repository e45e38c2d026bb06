/*
 * Covers the scene graph: name and type lookups through nested children, Parent kept in step with
 * direct edits to Children, initialization order through GameObjectTree, composition of world
 * transforms with mirroring, and deep cloning. MarkerNode records initialization in a static list
 * that the test clears before use.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    public class SceneGraphTests
    {
        public class MarkerNode : Node
        {
            /// <summary>
            /// Static, so it is shared by every MarkerNode; cleared before it is checked.
            /// </summary>
            public static readonly List<string> Initialized = new List<string>();

            public override void Initialize()
            {
                Initialized.Add(Name);
            }
        }

        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 1e-3f, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void LookupsSearchNestedChildrenAndTrackRuntimeEdits()
        {
            var root = new World { Name = "Root" };
            var actor = new Actor { Name = "Actor" };
            var inner = new MarkerNode { Name = "Inner" };
            var deep = new MarkerNode { Name = "Deep" };
            var other = new Node { Name = "Deep" };
            root.Children.Add(actor);
            actor.Children.Add(inner);
            inner.Children.Add(other);
            inner.Children.Add(deep);

            // Lookups go depth-first in child order. other was added before deep, so an untyped
            // Find returns it; a typed Find skips it.
            Assert.Same(other, root.Find("Deep"));
            Assert.Same(deep, NodeTree.Find<MarkerNode>(root, "Deep"));
            Assert.Null(root.Find<Actor>("Deep"));
            Assert.Same(inner, root.Find<MarkerNode>());
            // Only descendants are searched, never the node Find is called on.
            Assert.Null(inner.Find<MarkerNode>("Inner"));
            var markers = new List<MarkerNode>();
            root.FindAll(markers);
            // FindAll fills the caller's list in the same depth-first order.
            Assert.Equal(new INode[] { inner, deep }, markers);
            var named = new List<INode>();
            root.FindAll<INode>(n => n.Name == "Deep", named);
            Assert.Equal(new INode[] { other, deep }, named);
            Assert.Same(actor, NodeTree.FindParent<Actor>(deep));
            Assert.Same(root, deep.GetRoot());

            // Children is edited directly by the game: Parent follows adds, moves and removes.
            inner.Children.Remove(deep);
            Assert.Null(deep.Parent);
            Assert.Same(deep, deep.GetRoot());
            root.Children.Add(deep);
            Assert.Same(root, deep.Parent);
            // Removing inner takes its subtree along, so other no longer has an Actor above it.
            actor.Children.Remove(inner);
            Assert.Null(NodeTree.FindParent<Actor>(other));

            MarkerNode.Initialized.Clear();
            inner.Name = "Inner";
            actor.Children.Add(inner);
            GameObjectTree.Initialize(root);
            // deep now hangs directly under root, after actor. Depth-first order visits actor →
            // inner first and deep second; other is not a MarkerNode.
            Assert.Equal(new[] { "Inner", "Deep" }, MarkerNode.Initialized);
        }

        [Fact]
        public void WorldTransformComposesThroughTheParentChain()
        {
            var root = new Node();
            var parent = new Node();
            var child = new Node();
            root.Children.Add(parent);
            parent.Children.Add(child);
            root.Transform.Position = new Vector2(100, 50);
            root.Transform.Opacity = 0.5f;
            parent.Transform.Rotation = MathHelper.PiOver2;
            parent.Transform.Scale = 2f;
            parent.Transform.Opacity = 0.5f;
            child.Transform.Position = new Vector2(10, 0);
            child.Transform.Rotation = 0.25f;
            child.Transform.Scale = 3f;

            // The parent scale 2 turns (10,0) into 20, the 90° turn makes it (0,20), and root adds
            // (100,50). Rotations add, scales multiply to 6, and opacities to 0.25.
            AssertNear(new Vector2(100, 70), child.Transform.WorldPosition);
            Assert.Equal(MathHelper.PiOver2 + 0.25f, child.Transform.WorldRotation, 4);
            Assert.Equal(6f, child.Transform.WorldScale, 4);
            Assert.Equal(0.25f, child.Transform.WorldOpacity, 4);
            AssertNear(child.Transform.WorldPosition, Vector2.Transform(Vector2.Zero, child.Transform.WorldMatrix));

            // A mirrored parent mirrors the child's position and turns its rotation the other way.
            parent.Transform.Rotation = 0f;
            parent.Transform.FlipX = true;
            // The flip mirrors the scaled 20 to -20, giving (80,50), and negates the child's
            // rotation. A second FlipX on the child cancels the parent's.
            AssertNear(new Vector2(80, 50), child.Transform.WorldPosition);
            Assert.True(child.Transform.WorldFlipX);
            Assert.False(child.Transform.WorldFlipY);
            Assert.Equal(-0.25f, child.Transform.WorldRotation, 4);
            AssertNear(new Vector2(80, 50), Vector2.Transform(Vector2.Zero, child.Transform.WorldMatrix));
            child.Transform.FlipX = true;
            Assert.False(child.Transform.WorldFlipX);
        }

        [Fact]
        public void CloneCopiesTheSubtree()
        {
            var actor = new Actor { Name = "A", IsActive = false, ZIndex = 3 };
            actor.Transform.Position = new Vector2(5, 6);
            actor.Transform.FlipY = true;
            var child = new MarkerNode { Name = "C", IsVisible = false };
            actor.Children.Add(child);

            // The copy gets its own child parented to it, while the original child keeps its
            // original parent.
            var copy = actor.Clone<Actor>();

            Assert.NotSame(actor, copy);
            Assert.Equal("A", copy.Name);
            Assert.False(copy.IsActive);
            Assert.Equal(3, copy.ZIndex);
            Assert.Equal(new Vector2(5, 6), copy.Transform.Position);
            Assert.True(copy.Transform.FlipY);
            var copiedChild = Assert.IsType<MarkerNode>(Assert.Single(copy.Children));
            Assert.NotSame(child, copiedChild);
            Assert.False(copiedChild.IsVisible);
            Assert.Same(copy, copiedChild.Parent);
            Assert.Same(actor, child.Parent);
        }
    }
}
