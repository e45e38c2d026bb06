/*
 * Builds object graphs from XML by reflection. Read resolves an element name to a type through
 * XmlTypes, checks it against the expected type, and passes it to Create. Create makes a
 * collection, a parsed simple value, a loaded asset instance (when an Asset attribute is present)
 * or a new instance, which Populate then fills. Populate maps attributes to members, falling back
 * to a node's Transform. It maps child elements to members through ReadMember, to node children,
 * or to list items, recursing through Read. Failures come out as InvalidDataException with the
 * file name, the line when known, and the element name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Xml
{
    /// <summary>
    /// Reflective XML reader: an element names a type, attributes and child elements named after
    /// members set them, other child elements of a node become its children (see XmlSerializer).
    /// Values of non-simple types given as text are loaded through the content manager.
    /// </summary>
    public class XmlObjectReader
    {
        /// <summary>
        /// Found once by reflection, so Convert can close the generic one-parameter Load over a
        /// type known only at run time.
        /// </summary>
        private static readonly MethodInfo _loadMethod = typeof(IContentManager).GetMethods()
            .First(m => m.Name == "Load" && m.GetParameters().Length == 1);
        /// <summary>
        /// The two-parameter Load, which Create calls with the asset name and true for Asset
        /// references.
        /// </summary>
        private static readonly MethodInfo _loadUniqueMethod = typeof(IContentManager).GetMethods()
            .First(m => m.Name == "Load" && m.GetParameters().Length == 2);

        /// <summary>
        /// Names the content asset that an element refers to, e.g. &lt;Caveman Asset="Actors/Caveman"/&gt;.
        /// </summary>
        public const string AssetAttribute = "Asset";

        private readonly IContentManager _contentManager;
        private readonly string _fileName;
        /// <summary>
        /// Only instances made through Activator are recorded; asset references, collections and
        /// simple values are not.
        /// </summary>
        private readonly List<object> _createdObjects = new List<object>();

        public XmlObjectReader(IContentManager contentManager, string fileName)
        {
            // contentManager may be null. An Asset attribute is then looked up as an ordinary
            // member, and text for non-simple types fails in Convert.
            _contentManager = contentManager;
            _fileName = fileName;
        }

        /// <summary>
        /// Every object read, in the order their elements were completed (children before parents).
        /// </summary>
        public List<object> CreatedObjects
        {
            get { return _createdObjects; }
        }

        public static XElement LoadRoot(string path)
        {
            // SetLineInfo lets Error report line numbers. The stream can be closed once the
            // document is loaded.
            using (Stream stream = File.OpenRead(path))
                return XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
        }

        /// <summary>
        /// Reads the object described by element; its type must be assignable to expectedType.
        /// </summary>
        public object Read(XElement element, Type expectedType)
        {
            string name = element.Name.LocalName;
            Type type;
            // When XmlTypes reports an item type for expectedType, an element starting with
            // "ArrayOf" takes expectedType itself instead of resolving its name.
            if (name.StartsWith("ArrayOf", StringComparison.Ordinal) && XmlTypes.GetItemType(expectedType) != null)
                type = expectedType;
            else
                type = XmlTypes.Resolve(name, expectedType);
            if (type == null)
                throw Error(element, "unknown type '" + name + "'");
            // Checked here so that a mismatch is reported at this element's line rather than as a
            // later cast failure.
            if (!expectedType.IsAssignableFrom(type))
                throw Error(element, "type " + type.FullName + " is not a " + expectedType.Name);
            return Create(element, type);
        }

        /// <summary>
        /// Creates an instance of type and fills it from the attributes and children of element.
        /// </summary>
        private object Create(XElement element, Type type)
        {
            // Collections are tested before simple types, and both before instance creation, so a
            // collection type is always filled from child elements.
            Type itemType = XmlTypes.GetItemType(type);
            if (itemType != null)
                return XmlTypes.ToCollection(type, itemType, ReadItems(element, itemType));
            if (XmlTypes.IsSimple(type))
                return Convert(element, element.Value, type);
            if (type.IsAbstract || type.IsInterface)
                throw Error(element, "cannot create an instance of " + type.FullName);
            XAttribute asset = element.Attribute(AssetAttribute);
            // Ignored without a content manager, in which case the attribute is handled by
            // Populate like any other.
            if (asset != null && _contentManager != null)
            {
                // A reference: a fresh instance of that content asset, with this element's members on top.
                object referenced;
                try
                {
                    // DoNotWrapExceptions delivers the loader's own exception rather than a
                    // TargetInvocationException. The filter can then let an InvalidDataException
                    // from a nested read pass unchanged and keep its innermost location.
                    referenced = _loadUniqueMethod.MakeGenericMethod(type).Invoke(_contentManager, BindingFlags.DoNotWrapExceptions, null, new object[] { asset.Value, true }, null);
                }
                catch (Exception e) when (!(e is InvalidDataException))
                {
                    throw Error(element, e.Message, e);
                }
                // This element's attributes and children are applied on top of the loaded
                // instance, which is not added to CreatedObjects.
                Populate(element, referenced);
                return referenced;
            }
            object value;
            try
            {
                // Needs a parameterless constructor; any failure is reported with its cause.
                value = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw Error(element, "cannot create " + type.FullName + ": " + e.Message, e);
            }
            Populate(element, value);
            // Added after Populate, so nested objects come before the object containing them.
            _createdObjects.Add(value);
            return value;
        }

        /// <summary>
        /// Sets members of target from the attributes and child elements of element.
        /// </summary>
        public void Populate(XElement element, object target)
        {
            Type type = target.GetType();
            INode node = target as INode;
            foreach (XAttribute attribute in element.Attributes())
            {
                // Skips xmlns declarations and attributes in a namespace.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None)
                    continue;
                string name = attribute.Name.LocalName;
                // Create has already used the Asset attribute.
                if (name == AssetAttribute && _contentManager != null)
                    continue;
                MemberInfo member = XmlTypes.FindMember(type, name);
                object owner = target;
                // A node attribute with no matching member on the node type is tried on its
                // Transform, so Rotation="1.5" sets Transform.Rotation unless the node type has
                // its own Rotation member.
                if (member == null && node != null)
                {
                    member = XmlTypes.FindMember(typeof(Transform), name);
                    owner = node.Transform;
                }
                if (member == null || !XmlTypes.CanWrite(member))
                    throw Error(element, "unknown or read-only attribute '" + name + "' for " + type.Name);
                // The text is converted to the member's type; for a non-simple type it is an asset
                // name.
                Set(element, member, owner, Convert(element, attribute.Value, XmlTypes.MemberType(member)));
            }

            Type listItemType = XmlTypes.GetItemType(type);
            foreach (XElement child in element.Elements())
            {
                // A child element that names a member always sets that member. Otherwise a node
                // takes it as a child read as INode, and a collection takes it as an item.
                // Anything else is an error.
                MemberInfo member = XmlTypes.FindMember(type, child.Name.LocalName);
                if (member != null)
                    ReadMember(child, member, target);
                else if (node != null)
                    node.Children.Add((INode)Read(child, typeof(INode)));
                else if (listItemType != null)
                    XmlTypes.AddItems(target, listItemType, new[] { ReadItem(child, listItemType) });
                else
                    throw Error(child, "unknown element '" + child.Name.LocalName + "' in " + type.Name);
            }
        }

        private void ReadMember(XElement element, MemberInfo member, object target)
        {
            Type type = XmlTypes.MemberType(member);
            bool canWrite = XmlTypes.CanWrite(member);
            // The current value is read first so that read-only collections and objects can be
            // filled in place.
            object current = XmlTypes.GetValue(member, target);
            Type itemType = XmlTypes.GetItemType(type);
            if (itemType != null)
            {
                // A writable member gets a new collection. A read-only one that is not an array
                // has the items appended, because arrays cannot grow.
                IList items = ReadItems(element, itemType);
                if (canWrite)
                    Set(element, member, target, XmlTypes.ToCollection(type, itemType, items));
                else if (current != null && !type.IsArray)
                    XmlTypes.AddItems(current, itemType, items);
                else
                    throw Error(element, "read-only member '" + member.Name + "'");
                return;
            }

            // After the text case, the remaining cases are handled in this order. A read-only
            // object is populated in place. A single child without attributes, which is not a
            // member name of the type (or whose type is abstract or an interface), is read as a
            // typed value. Otherwise the element itself holds the members of a new instance of the
            // declared type.
            List<XElement> children = element.Elements().ToList();
            bool hasAttributes = element.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None);
            // Text-only elements (no child elements, no attributes, non-blank text) are converted
            // too, so a non-simple member can name an asset, e.g. <Texture>Sprites/Hero</Texture>.
            if (XmlTypes.IsSimple(type) || (children.Count == 0 && !hasAttributes && element.Value.Trim().Length > 0))
            {
                if (!canWrite)
                    throw Error(element, "read-only member '" + member.Name + "'");
                Set(element, member, target, Convert(element, element.Value, type));
            }
            else if (!canWrite && current != null)
                Populate(element, current);
            else if (!canWrite)
                throw Error(element, "read-only member '" + member.Name + "'");
            else if (children.Count == 1 && !hasAttributes
                && (type.IsAbstract || type.IsInterface || XmlTypes.FindMember(type, children[0].Name.LocalName) == null))
                Set(element, member, target, Read(children[0], type));
            else
                Set(element, member, target, Create(element, type));
        }

        private IList ReadItems(XElement element, Type itemType)
        {
            // Each child element is one item, kept in document order.
            var items = new List<object>();
            foreach (XElement child in element.Elements())
                items.Add(ReadItem(child, itemType));
            return items;
        }

        private object ReadItem(XElement element, Type itemType)
        {
            // Simple items take their element's text. Other items are read as typed elements, so
            // each can name a more derived type.
            return XmlTypes.IsSimple(itemType) ? Convert(element, element.Value, itemType) : Read(element, itemType);
        }

        /// <summary>
        /// Simple values are parsed; anything else is the name of an asset for the content manager.
        /// </summary>
        private object Convert(XElement element, string text, Type type)
        {
            // The filter lets an InvalidDataException from a deeper read pass unchanged instead of
            // rewrapping it with this element's location.
            try
            {
                if (XmlTypes.IsSimple(type))
                    return XmlTypes.Parse(text, type);
                if (_contentManager == null)
                    throw new InvalidOperationException("no content manager to load " + type.Name + " '" + text + "'");
                // Asset names are trimmed so that surrounding whitespace in the element text is
                // ignored.
                return _loadMethod.MakeGenericMethod(type).Invoke(_contentManager, BindingFlags.DoNotWrapExceptions, null, new object[] { text.Trim() }, null);
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw Error(element, e.Message, e);
            }
        }

        private void Set(XElement element, MemberInfo member, object target, object value)
        {
            try
            {
                XmlTypes.SetValue(member, target, value);
            }
            catch (Exception e)
            {
                // Unwraps reflective setter failures so the message is the setter's own.
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                throw Error(element, "cannot set '" + member.Name + "': " + inner.Message, inner);
            }
        }

        private Exception Error(XElement element, string message, Exception inner = null)
        {
            // XElement implements IXmlLineInfo; without line info only the file name is given,
            // e.g. "Scene.xml(12): <Sprite>: unknown type 'Foo'".
            var info = (IXmlLineInfo)element;
            string where = _fileName + (info.HasLineInfo() ? "(" + info.LineNumber + ")" : string.Empty);
            return new InvalidDataException(where + ": <" + element.Name.LocalName + ">: " + message, inner);
        }
    }
}
