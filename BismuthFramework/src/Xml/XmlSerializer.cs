using System;
using System.IO;
using System.Xml.Linq;

namespace Bismuth.Framework.Xml
{
    /// <summary>
    /// Reads and writes objects of type T as XML files. Format (the same one the content manager reads):
    /// the root element is the type's simple class name (ArrayOfX for X[] or List&lt;X&gt;); an
    /// attribute or a child element named after a public property or field sets it; simple values are
    /// text (numbers and bool in invariant culture, enums by name, Vector2 "x y",
    /// Rectangle "x y w h", Color "r g b [a]" or a colour name, BoundingBox2
    /// "minX minY maxX maxY"); a collection member's child elements are its items (simple items as
    /// e.g. &lt;Keys&gt;Space&lt;/Keys&gt;, objects by type name); an object member's element is the object
    /// itself (its attributes and children are the object's members) or holds one element naming a
    /// derived type; other child elements of a node are its children; [XmlIgnore] members are skipped.
    /// </summary>
    public class XmlSerializer<T>
    {
        public T Load(string path)
        {
            path = NormalizePath(path);
            var reader = new XmlObjectReader(null, path);
            return (T)reader.Read(XmlObjectReader.LoadRoot(path), typeof(T));
        }

        public void Save(string path, T value)
        {
            path = NormalizePath(path);
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            new XDocument(XmlObjectWriter.Write(value)).Save(path);
        }

        /// <summary>
        /// Paths written with Windows separators ("Content\Input\X.xml") also work elsewhere; relative
        /// paths start at the executable's folder, like the content manager's, whatever the working folder.
        /// </summary>
        private static string NormalizePath(string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(AppContext.BaseDirectory, path);
        }
    }
}
