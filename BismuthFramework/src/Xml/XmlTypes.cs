/*
 * Serves the XML reader and writer with a simple-name index of the loaded assemblies' types,
 * reflection helpers for public properties and fields, and the text form of simple values. Resolve
 * rebuilds its index under a lock whenever the number of loaded assemblies changes. The member
 * helpers treat every MemberInfo as either a PropertyInfo or a FieldInfo. Parse and Format share
 * one space-separated, invariant-culture text format. ElementName, GetItemType and ToCollection
 * decide how collections are named and rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Xml
{
    /// <summary>
    /// Type lookup by simple name over the loaded assemblies, member lookup and the text form of
    /// simple values, shared by the XML reader and writer.
    /// </summary>
    public static class XmlTypes
    {
        /// <summary>
        /// Guards _typesByName and _assemblyCount, which are read and replaced together.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Keyed by simple type name. One name can map to several types from different namespaces
        /// or assemblies.
        /// </summary>
        private static Dictionary<string, List<Type>> _typesByName;
        /// <summary>
        /// The number of loaded assemblies when the index was last built. A different count
        /// triggers a rebuild.
        /// </summary>
        private static int _assemblyCount;

        /// <summary>
        /// The type named name (simple class name): types assignable to expectedType first, then
        /// MeIsland.* types, then Bismuth.* types. Null if there is none.
        /// </summary>
        public static Type Resolve(string name, Type expectedType)
        {
            // If the expected type already has the requested name, it is returned without touching
            // the index.
            if (expectedType != null && expectedType.Name == name)
                return expectedType;
            List<Type> candidates;
            lock (_lock)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // Only the assembly count is compared, so loading more assemblies triggers a
                // rebuild on the next Resolve.
                if (_typesByName == null || assemblies.Length != _assemblyCount)
                    _typesByName = BuildIndex(assemblies);
                _assemblyCount = assemblies.Length;
                if (!_typesByName.TryGetValue(name, out candidates))
                    return null;
            }
            // Assignability to expectedType sorts before namespace rank. For example, if "Enemy"
            // matches both MeIsland.Enemy and Bismuth.Framework.Enemy, but only the second fits
            // expectedType, the second is returned. With no expectedType, the MeIsland one wins.
            return candidates
                .OrderBy(t => expectedType != null && expectedType.IsAssignableFrom(t) ? 0 : 1)
                .ThenBy(t => Rank(t.Namespace))
                .First();
        }

        /// <summary>
        /// A null namespace (the global namespace) counts as empty and ranks 2. A namespace named
        /// exactly "Bismuth" also ranks 2, because only the "Bismuth." prefix is checked.
        /// </summary>
        private static int Rank(string ns)
        {
            ns = ns ?? string.Empty;
            if (ns == "MeIsland" || ns.StartsWith("MeIsland.", StringComparison.Ordinal))
                return 0;
            return ns.StartsWith("Bismuth.", StringComparison.Ordinal) ? 1 : 2;
        }

        private static Dictionary<string, List<Type>> BuildIndex(Assembly[] assemblies)
        {
            var index = new Dictionary<string, List<Type>>();
            var all = new List<Assembly>(assemblies);
            // The entry assembly is added in case it is not among the domain's loaded assemblies.
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && !all.Contains(entry))
                all.Add(entry);
            foreach (Assembly assembly in all)
            {
                // Dynamic assemblies are skipped.
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types in an assembly fail to load, the types that did load are
                    // still indexed.
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    // Interfaces, open generic definitions and non-public types are left out.
                    // Abstract classes and closed types stay in.
                    if (type.IsInterface || type.IsGenericTypeDefinition || !(type.IsPublic || type.IsNestedPublic))
                        continue;
                    List<Type> list;
                    if (!index.TryGetValue(type.Name, out list))
                        index[type.Name] = list = new List<Type>();
                    list.Add(type);
                }
            }
            return index;
        }

        /// <summary>
        /// The item type if type is an array or implements ICollection&lt;T&gt; (List&lt;T&gt;...), else null.
        /// </summary>
        public static Type GetItemType(Type type)
        {
            // An array's item type is its element type, so int[] gives int.
            if (type.IsArray)
                return type.GetElementType();
            if (type == typeof(string))
                return null;
            // An interface type checks itself as well as its base interfaces. So IList<X>,
            // ICollection<X> or IEnumerable<X> declared as a member type all give X. IEnumerable<>
            // only counts for interface types, so a class that implements only IEnumerable<int>
            // gives null.
            foreach (Type i in type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : type.GetInterfaces())
            {
                if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(ICollection<>)
                    || i.GetGenericTypeDefinition() == typeof(IEnumerable<>) && type.IsInterface))
                    return i.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// The public instance property (most derived) or field named name, unless it is [XmlIgnore].
        /// </summary>
        public static MemberInfo FindMember(Type type, string name)
        {
            // The walk starts at the most derived type and uses DeclaredOnly lookups, so the first
            // hit is the most derived member. At each level a property is checked before a field.
            // Indexers are passed over. An [XmlIgnore] hit returns null rather than falling back
            // to a base member of the same name.
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property.IsDefined(typeof(XmlIgnoreAttribute), true) ? null : property;
                FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.IsDefined(typeof(XmlIgnoreAttribute), true) ? null : field;
            }
            return null;
        }

        public static Type MemberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            // Anything that is not a PropertyInfo is cast to FieldInfo, so any other kind of
            // member would throw here.
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        public static bool CanWrite(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            // A property needs a public setter. A field must not be readonly.
            return property != null ? property.GetSetMethod() != null : !((FieldInfo)member).IsInitOnly;
        }

        public static object GetValue(MemberInfo member, object target)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
                return property.GetGetMethod() == null ? null : property.GetValue(target);
            return ((FieldInfo)member).GetValue(target);
        }

        public static void SetValue(MemberInfo member, object target, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
                property.SetValue(target, value);
            else
                ((FieldInfo)member).SetValue(target, value);
        }

        /// <summary>
        /// True for types written as text: strings, numbers, bool, enums, Vector2, Rectangle, Color,
        /// BoundingBox2 and their nullable forms.
        /// </summary>
        public static bool IsSimple(Type type)
        {
            // Nullable forms are unwrapped first, so int? counts as simple just as int does.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // BoundingBox2 is matched by its full name, so no compile-time reference to it is
            // needed.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Vector2)
                || type == typeof(Rectangle) || type == typeof(Color) || type.FullName == "Bismuth.Framework.BoundingBox2";
        }

        public static object Parse(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            CultureInfo c = CultureInfo.InvariantCulture;
            // Strings are returned exactly as given. Every other type is parsed from trimmed text.
            if (type == typeof(string))
                return text;
            text = text.Trim();
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(bool))
                return bool.Parse(text);
            // Other primitives are converted in invariant culture, so "1.5" parses as a float
            // whatever the machine's culture.
            if (type.IsPrimitive)
                return Convert.ChangeType(text, type, c);
            if (type == typeof(Color))
            {
                // A colour name such as "CornflowerBlue" is looked up first as a static Color
                // property. Text that matches no such property falls through to number parsing.
                PropertyInfo named = typeof(Color).GetProperty(text, BindingFlags.Public | BindingFlags.Static);
                if (named != null && named.PropertyType == typeof(Color))
                    return named.GetValue(null);
            }
            // Numbers may be separated by spaces, commas, tabs or line breaks, so "10, 20" gives
            // two numbers. A non-numeric part makes float.Parse throw a FormatException.
            float[] n = text.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, NumberStyles.Float, c)).ToArray();
            if (type == typeof(Vector2) && (n.Length == 1 || n.Length == 2))
                return n.Length == 1 ? new Vector2(n[0]) : new Vector2(n[0], n[1]);
            if (type == typeof(Rectangle) && n.Length == 4)
                return new Rectangle((int)n[0], (int)n[1], (int)n[2], (int)n[3]);
            if (type == typeof(Color) && (n.Length == 3 || n.Length == 4))
                return new Color((int)n[0], (int)n[1], (int)n[2], n.Length == 4 ? (int)n[3] : 255);
            if (type.FullName == "Bismuth.Framework.BoundingBox2" && n.Length == 4)
                return Activator.CreateInstance(type, n[0], n[1], n[2], n[3]);
            // A wrong count of numbers ends here. For example, a Rectangle given as "1 2 3" throws
            // a FormatException.
            throw new FormatException("'" + text + "' is not a valid " + type.Name + ".");
        }

        public static string Format(object value)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            // Written in lower case, so the text differs from bool.ToString's "True".
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Vector2)
                return Join(((Vector2)value).X, ((Vector2)value).Y);
            if (value is Rectangle)
            {
                var r = (Rectangle)value;
                return Join(r.X, r.Y, r.Width, r.Height);
            }
            if (value is Color)
            {
                var col = (Color)value;
                // Colours are always written as four numbers including alpha, never as a name.
                return Join(col.R, col.G, col.B, col.A);
            }
            if (value.GetType().FullName == "Bismuth.Framework.BoundingBox2")
            {
                // Min and Max are read by reflection through FindMember, so BoundingBox2 needs
                // public, readable members of those names.
                var min = (Vector2)GetValue(FindMember(value.GetType(), "Min"), value);
                var max = (Vector2)GetValue(FindMember(value.GetType(), "Max"), value);
                return Join(min.X, min.Y, max.X, max.Y);
            }
            var formattable = value as IFormattable;
            // Numbers are formatted in invariant culture, so 1.5f becomes "1.5". Enums are
            // excluded and use ToString, which gives the member name. Strings are not
            // IFormattable, so they are returned as they are.
            return formattable != null && !(value is Enum) ? formattable.ToString(null, c) : value.ToString();
        }

        private static string Join(params float[] values)
        {
            // Each float uses invariant culture, and the values are joined by single spaces, which
            // is the form Parse splits on.
            return string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Element name of a value of this type: the simple class name, ArrayOfX for collections.
        /// </summary>
        public static string ElementName(Type type)
        {
            Type itemType = GetItemType(type);
            // The naming recurses, so List<Enemy> becomes "ArrayOfEnemy" and int[][] becomes
            // "ArrayOfArrayOfInt32".
            return itemType != null ? "ArrayOf" + ElementName(itemType) : type.Name;
        }

        /// <summary>
        /// Builds a value of collectionType (array, list or other collection class) from items.
        /// </summary>
        public static object ToCollection(Type collectionType, Type itemType, IList items)
        {
            if (collectionType.IsArray)
            {
                // The array is sized exactly to the item count. CopyTo throws if an item does not
                // fit itemType.
                Array array = Array.CreateInstance(itemType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            // An interface or abstract collection type gets a List<itemType>, so a member declared
            // as IList<X> receives a List<X>. A concrete type needs a public parameterless
            // constructor.
            Type concrete = collectionType.IsInterface || collectionType.IsAbstract
                ? typeof(List<>).MakeGenericType(itemType) : collectionType;
            object collection = Activator.CreateInstance(concrete);
            AddItems(collection, itemType, items);
            return collection;
        }

        public static void AddItems(object collection, Type itemType, IList items)
        {
            // Add is taken from ICollection<itemType>, so the collection object must implement
            // that interface.
            MethodInfo add = typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add");
            foreach (object item in items)
                add.Invoke(collection, new[] { item });
        }
    }
}
