/*
 * Tests content loading and the XML serializer using small Xt fixture types. XtNode records its
 * Name in a shared static list when LoadContent runs, so tests can see which nodes were loaded and
 * in what order. Each ContentTests instance creates a unique temporary root with a Worlds folder,
 * and Dispose deletes it recursively, which xUnit does after each test. One test loads a world
 * through ContentManager and checks attribute parsing, nesting, caching, forced reloads and error
 * messages. The other round-trips XtSettings and reads a hand-written array file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeIsland.Tests
{
    public enum XtMode { None, Fast, Slow }

    public class XtItem
    {
        public string Label { get; set; }
        public int[] Values { get; set; }
    }

    /// <summary>
    /// This subclass is stored in properties declared as XtItem, so the round trip shows the
    /// serializer keeps the derived type.
    /// </summary>
    public class XtSpecialItem : XtItem
    {
        public float Weight { get; set; }
    }

    public class XtSettings
    {
        public XtMode Mode { get; set; }
        public int[] Numbers { get; set; }
        public XtItem[] Items { get; set; }
        public List<Keys> Keys { get; set; }
        public XtItem Main { get; set; }
        public Vector2 Offset { get; set; }
        public Color Tint { get; set; }

        /// <summary>
        /// The test expects this property to be absent from the saved file and null after loading.
        /// </summary>
        [XmlIgnore]
        public string Runtime { get; set; }
    }

    public class XtNode : Node, ILoadContent
    {
        /// <summary>
        /// The list is static and shared by every XtNode, so a test must clear it before loading.
        /// </summary>
        public static readonly List<string> Loaded = new List<string>();

        public XtMode Mode { get; set; }
        public Vector2 Velocity { get; set; }
        public Color Tint { get; set; }
        public int[] Steps { get; set; }
        public XtItem Item { get; set; }
        public XtNode Buddy { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            Loaded.Add(Name);
        }
    }

    public class ContentTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "e2a_content_" + Guid.NewGuid().ToString("N"));

        public ContentTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Worlds"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void NodeTreeLoadsWithTypedPropertiesCachingAndLoadContent()
        {
            // The world covers each attribute form the loader must parse: an enum by name, Vector2
            // as "x y", and Color as "r g b" or a color name. Position, Rotation and FlipX land on
            // Transform. Typed array items and a Buddy property holding a nested node element are
            // also included.
            File.WriteAllText(Path.Combine(_root, "Worlds", "Test.xml"), @"
<World Name='Root'>
  <XtNode Name='A' Mode='Fast' Velocity='1.5 -2' Tint='10 20 30' Position='100 50' Rotation='0.5' FlipX='true'>
    <Steps><Int32>3</Int32><Int32>4</Int32></Steps>
    <Item Label='x'><Values><int>7</int></Values></Item>
    <Buddy><XtNode Name='Buddy' Tint='Red'/></Buddy>
    <Actor Name='B' IsActive='false' IsVisible='false' ZIndex='2'>
      <Transform Scale='2' Opacity='0.5'/>
      <XtNode Name='C'/>
    </Actor>
  </XtNode>
</World>");
            var content = new ContentManager(new GameServiceContainer(), _root);
            XtNode.Loaded.Clear();

            var world = content.Load<World>("Worlds/Test");

            var a = world.Find<XtNode>("A");
            Assert.Equal(XtMode.Fast, a.Mode);
            Assert.Equal(new Vector2(1.5f, -2f), a.Velocity);
            Assert.Equal(new Color(10, 20, 30), a.Tint);
            Assert.Equal(new Vector2(100, 50), a.Transform.Position);
            Assert.Equal(0.5f, a.Transform.Rotation);
            Assert.True(a.Transform.FlipX);
            Assert.Equal(new[] { 3, 4 }, a.Steps);
            Assert.Equal("x", a.Item.Label);
            Assert.Equal(new[] { 7 }, a.Item.Values);
            Assert.Equal(Color.Red, a.Buddy.Tint);
            var b = world.Find<Actor>("B");
            Assert.Same(a, b.Parent);
            Assert.False(b.IsActive);
            Assert.False(b.IsVisible);
            Assert.Equal(2, b.ZIndex);
            Assert.Equal(2f, b.Transform.Scale);
            Assert.Equal(0.5f, b.Transform.Opacity);
            Assert.Same(b, world.Find<XtNode>("C").Parent);
            // Nested nodes get LoadContent before the node that holds them: Buddy, then C inside
            // B, then A. World is not an XtNode, so it records nothing.
            Assert.Equal(new[] { "Buddy", "C", "A" }, XtNode.Loaded);

            // A second load of the same asset name returns the cached instance, even when
            // requested as INode.
            Assert.Same(world, content.Load<INode>("Worlds/Test"));
            // Passing true bypasses the cache. The fresh tree runs LoadContent on its three
            // XtNodes again, bringing the list from 3 to 6.
            var fresh = content.Load<World>("Worlds/Test", true);
            Assert.NotSame(world, fresh);
            Assert.NotSame(a, fresh.Find<XtNode>("A"));
            Assert.Equal(6, XtNode.Loaded.Count);

            // Speed is not a property of XtNode. The error must name the file and the line the bad
            // element is on, "Bad.xml(2)", and also the attribute.
            File.WriteAllText(Path.Combine(_root, "Worlds", "Bad.xml"), "<World>\n  <XtNode Speed='1'/>\n</World>");
            var error = Assert.Throws<InvalidDataException>(() => content.Load<World>("Worlds/Bad"));
            Assert.Contains("Bad.xml(2)", error.Message);
            Assert.Contains("Speed", error.Message);
        }

        [Fact]
        public void SerializerRoundTripsSettingsAndReadsInputShape()
        {
            var settings = new XtSettings
            {
                Mode = XtMode.Slow,
                Numbers = new[] { 1, 2, 3 },
                Items = new XtItem[] { new XtItem { Label = "a", Values = new[] { 5 } }, new XtSpecialItem { Label = "b", Weight = 0.25f } },
                Keys = new List<Keys> { Keys.Space, Keys.Left },
                Main = new XtSpecialItem { Label = "main", Weight = 2f },
                Offset = new Vector2(-1.25f, 3f),
                Tint = new Color(1, 2, 3, 4),
                Runtime = "not saved"
            };
            string path = Path.Combine(_root, "settings.xml");
            var serializer = new XmlSerializer<XtSettings>();

            serializer.Save(path, settings);
            XtSettings loaded = serializer.Load(path);

            Assert.DoesNotContain("Runtime", File.ReadAllText(path));
            Assert.Null(loaded.Runtime);
            Assert.Equal(XtMode.Slow, loaded.Mode);
            Assert.Equal(new[] { 1, 2, 3 }, loaded.Numbers);
            Assert.Equal("a", loaded.Items[0].Label);
            Assert.Equal(new[] { 5 }, loaded.Items[0].Values);
            Assert.Equal(0.25f, Assert.IsType<XtSpecialItem>(loaded.Items[1]).Weight);
            Assert.Equal(new[] { Keys.Space, Keys.Left }, loaded.Keys);
            Assert.Equal(2f, Assert.IsType<XtSpecialItem>(loaded.Main).Weight);
            Assert.Equal(new Vector2(-1.25f, 3f), loaded.Offset);
            Assert.Equal(new Color(1, 2, 3, 4), loaded.Tint);

            // The root element name and xsi namespace are those the standard XmlSerializer uses
            // for an array. An empty Main element still yields an object, and an element with no
            // Keys yields null.
            File.WriteAllText(path, @"<?xml version='1.0'?>
<ArrayOfXtSettings xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
  <XtSettings><Mode>Fast</Mode><Keys><Keys>Space</Keys><Keys>Up</Keys></Keys><Main /></XtSettings>
  <XtSettings />
</ArrayOfXtSettings>");
            XtSettings[] array = new XmlSerializer<XtSettings[]>().Load(path);
            Assert.Equal(2, array.Length);
            Assert.Equal(XtMode.Fast, array[0].Mode);
            Assert.Equal(new[] { Keys.Space, Keys.Up }, array[0].Keys);
            Assert.NotNull(array[0].Main);
            Assert.Null(array[1].Keys);
        }
    }
}
