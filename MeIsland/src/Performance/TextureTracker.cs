/*
 * Records which textures are drawn, in draw order, and maps each one back to the name it was
 * loaded under. The constructor reads the content manager's private loadedAssets dictionary by
 * reflection, and later name lookups go through that dictionary. Push adds an entry only when the
 * texture differs from the previous one, so a run of draws that share a texture becomes one entry.
 * GetInfo turns the entries into labels, and Clear empties the list so a new record can start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MeIsland.Helpers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Performance
{
    public class TextureTracker
    {
        private readonly Dictionary<string, object> _loadedAssets;
        private readonly List<AssetTexture> _drawedTextures = new List<AssetTexture>();

        public TextureTracker(ContentManager contentManager)
        {
            if (contentManager == null) throw new ArgumentNullException("contentManager");

            Type type = typeof(ContentManager);
            // The field is found by name with both public and non-public flags, and GetValue
            // returns the dictionary object itself, not a snapshot.
            FieldInfo fieldInfo = type.GetField("loadedAssets", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            _loadedAssets = (Dictionary<string, object>)fieldInfo.GetValue(contentManager);
        }

        public void Push(Texture2D texture)
        {
            Push(texture, texture);
        }

        public void Push(SpriteFont font)
        {
            // A sprite font draws from its glyph texture, which is read from the private _texture
            // field. The font stays the asset, so the name lookup finds the font's own entry.
            Texture2D texture = ReflectionHelper.GetFieldValue<Texture2D>(font, "_texture");
            Push(font, texture);
        }

        public void Push(object asset, Texture2D texture)
        {
            // Only consecutive duplicates are merged: pushing A, A, B, A gives the three entries
            // A, B, A.
            if (_drawedTextures.Count == 0 || _drawedTextures[_drawedTextures.Count - 1].Texture != texture)
            {
                _drawedTextures.Add(new AssetTexture { Asset = asset, Texture = texture });
            }
        }

        public void Clear()
        {
            _drawedTextures.Clear();
        }

        public string[] GetInfo()
        {
            return _drawedTextures.Select(GetAssetName).ToArray();
        }

        private string GetAssetName(AssetTexture assetTexture)
        {
            // A linear search matches the stored asset by reference (object ==). An asset that is
            // not in the dictionary is labeled Unidentified. Example: a 256 by 128 texture loaded
            // as Tiles gives "Tiles [256 x 128]".
            return (_loadedAssets.FirstOrDefault(kv => kv.Value == assetTexture.Asset).Key
                ?? "Unidentified")
                + " [" + assetTexture.Texture.Width + " x " + assetTexture.Texture.Height + "]";
        }

        private struct AssetTexture
        {
            public object Asset;
            public Texture2D Texture;
        }
    }
}
