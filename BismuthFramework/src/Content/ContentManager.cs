/*
 * Resolves an asset name to a file and keeps track of what it builds. Load normalizes the name and
 * splits off a '#frame' reference. It then tries the cache, the .xml file, a .png or .mgfx file
 * and finally the base XNA loader, in that order. Textures and effects built here go into both
 * LoadedAssets and a disposal list, which Unload empties before the base Unload runs. For XML, the
 * LoadContent hooks run only after the asset has been stored in the cache, unless the load was
 * unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Content
{
    /// <summary>
    /// Content manager for the files under RootDirectory: name.xml is read with the reflective XML
    /// reader (a &lt;SpriteSheet Texture="..."&gt; root gives SpriteFrame[]), Texture2D from name.png,
    /// Effect from name.mgfx, anything else through XNA (.xnb). "Sheet#Frame" is one frame of a
    /// sheet. Assets are cached per name; Load(name, true) re-reads XML assets into a new instance.
    /// After an XML asset is read, LoadContent(this) is called on every object read from it that
    /// implements ILoadContent, children before parents (Caveman.LoadContent binds weapons that their own LoadContent has set up).
    /// </summary>
    public class ContentManager : Microsoft.Xna.Framework.Content.ContentManager, IContentManager
    {
        /// <summary>
        /// Holds only the assets this class constructs itself (PNG textures, .mgfx effects); what
        /// the base loader returns is never added, so Unload disposes this list separately.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        private GraphicsDevice GraphicsDevice
        {
            get
            {
                // The lookup happens on every access, so loading a texture or effect before the
                // device exists throws InvalidOperationException rather than passing on a null
                // device.
                var service = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                if (service == null || service.GraphicsDevice == null)
                    throw new InvalidOperationException("No graphics device available to load content.");
                return service.GraphicsDevice;
            }
        }

        public override T Load<T>(string assetName)
        {
            return Load<T>(assetName, false);
        }

        public T Load<T>(string assetName, bool unique)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            // Backslashes become slashes, so 'Sprites\Hero' and 'Sprites/Hero' share one cache
            // key.
            string name = assetName.Replace('\\', '/');
            int hash = name.IndexOf('#');
            // 'Hero#Idle' loads sheet 'Hero' as SpriteFrame[] and returns its 'Idle' frame; T must
            // accept a SpriteFrame or the cast throws.
            if (hash >= 0)
                return (T)(object)LoadFrame(name.Substring(0, hash), name.Substring(hash + 1), unique);

            string xmlPath = GetPath(name, ".xml");
            bool isXml = File.Exists(xmlPath);
            object asset;
            // A unique request for an XML asset skips the cache and re-reads the file. For non-XML
            // assets, unique has no effect, and a cached asset of the wrong type throws in Cast.
            if (!(unique && isXml) && LoadedAssets.TryGetValue(name, out asset))
                return Cast<T>(asset, name);

            if (isXml)
                return LoadXml<T>(name, xmlPath, unique);
            // The .png path is tried only when T is exactly Texture2D, so any other T falls
            // through to the .xnb loader; PNGs are decoded with premultiplied alpha.
            if (typeof(T) == typeof(Texture2D) && File.Exists(GetPath(name, ".png")))
            {
                using (Stream stream = File.OpenRead(GetPath(name, ".png")))
                    asset = Texture2D.FromStream(GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha);
            }
            else if (typeof(T) == typeof(Effect) && File.Exists(GetPath(name, ".mgfx")))
                asset = new Effect(GraphicsDevice, File.ReadAllBytes(GetPath(name, ".mgfx")));
            else
                return base.Load<T>(name);

            // Both branches above create a disposable graphics resource; it is cached under the
            // normalized name and kept for Unload.
            _disposables.Add((IDisposable)asset);
            LoadedAssets[name] = asset;
            return (T)asset;
        }

        public override void Unload()
        {
            // Disposes only what this class created, then calls the base Unload for the rest.
            foreach (IDisposable disposable in _disposables)
                disposable.Dispose();
            _disposables.Clear();
            base.Unload();
        }

        private string GetPath(string name, string extension)
        {
            // Paths resolve against the application base directory, not the working directory.
            // With RootDirectory 'Content', 'Levels/One' plus '.xml' gives
            // BaseDirectory/Content/Levels/One.xml.
            return Path.Combine(AppContext.BaseDirectory, RootDirectory, name + extension);
        }

        private static T Cast<T>(object asset, string name)
        {
            if (!(asset is T))
                throw new InvalidCastException("Asset '" + name + "' is a " + asset.GetType().Name + ", not a " + typeof(T).Name + ".");
            return (T)asset;
        }

        private T LoadXml<T>(string name, string path, bool unique)
        {
            XElement root = XmlObjectReader.LoadRoot(path);
            var reader = new XmlObjectReader(this, path);
            // The SpriteSheet root is special-cased only when T can hold a SpriteFrame[] (such as
            // SpriteFrame[] or object); otherwise the root is read as T like any other XML.
            object asset = root.Name.LocalName == "SpriteSheet" && typeof(T).IsAssignableFrom(typeof(SpriteFrame[]))
                ? ReadSpriteSheet(reader, root)
                : reader.Read(root, typeof(T));
            // Caching before the LoadContent pass means a hook that loads this same name gets the
            // instance being set up instead of reading the file again.
            if (!unique)
                LoadedAssets[name] = asset;

            // The reader is new for each call, so hooks run only for what this reader created; the
            // order of CreatedObjects decides the call order.
            foreach (object created in reader.CreatedObjects)
            {
                var loadContent = created as ILoadContent;
                if (loadContent != null)
                    loadContent.LoadContent(this);
            }
            return Cast<T>(asset, name);
        }

        private SpriteFrame[] ReadSpriteSheet(XmlObjectReader reader, XElement root)
        {
            XAttribute textureName = root.Attribute("Texture");
            // The sheet texture goes through Load, so it shares the cache with other loads; frames
            // that name their own texture keep it.
            Texture2D texture = textureName == null ? null : Load<Texture2D>(textureName.Value);
            SpriteFrame[] frames = root.Elements().Select(e => (SpriteFrame)reader.Read(e, typeof(SpriteFrame))).ToArray();
            foreach (SpriteFrame frame in frames)
            {
                if (frame.Texture == null)
                    frame.Texture = texture;
            }
            return frames;
        }

        private SpriteFrame LoadFrame(string sheetName, string frameName, bool unique)
        {
            // The sheet itself is always loaded shared, since unique is not passed on, so each
            // sheet is read once; a missing frame name raises ContentLoadException.
            SpriteFrame frame = Load<SpriteFrame[]>(sheetName).FirstOrDefault(f => f.Name == frameName);
            if (frame == null)
                throw new Microsoft.Xna.Framework.Content.ContentLoadException("Sprite sheet '" + sheetName + "' has no frame '" + frameName + "'.");
            if (!unique)
                return frame;
            // A unique frame is a copy of these four properties, so changing it leaves the cached
            // sheet's frame alone; the Texture object is shared, not copied.
            return new SpriteFrame { Name = frame.Name, Texture = frame.Texture, Rectangle = frame.Rectangle, Origin = frame.Origin };
        }
    }
}
