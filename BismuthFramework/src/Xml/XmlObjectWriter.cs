/*
 * Builds an XElement tree from an object graph. Write names the root element after the value's
 * runtime type, and WriteContent fills it in. A collection becomes one child per non-null item,
 * and a simple value becomes element text. Any other object is walked member by member through
 * XmlTypes: simple members become attributes, and complex members become child elements that
 * recurse back into WriteContent or Write.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Bismuth.Framework.Xml
{
    /// <summary>
    /// Writes objects in the form XmlObjectReader reads: simple members as attributes, other members
    /// as child elements, collection items as elements named after their type. Null members, [XmlIgnore]
    /// members and members without a public setter are left out.
    /// </summary>
    public static class XmlObjectWriter
    {
        public static XElement Write(object value)
        {
            // A null value throws here because GetType is called on it. WriteContent only calls
            // Write for items and members it has already checked for null.
            var element = new XElement(XmlTypes.ElementName(value.GetType()));
            WriteContent(element, value);
            return element;
        }

        private static void WriteContent(XElement element, object value)
        {
            Type type = value.GetType();
            // The collection check comes first, so an array or ICollection<T> of a simple type is
            // written as items, not as text. GetItemType returns null for string, so a string
            // still reaches the simple branch.
            Type itemType = XmlTypes.GetItemType(type);
            if (itemType != null)
            {
                foreach (object item in (IEnumerable)value)
                {
                    if (item == null)
                        continue;
                    // A simple item becomes an element named after its runtime type, so the int 5
                    // in a List<int> is written as <Int32>5</Int32>. A complex item goes through
                    // Write, so its element carries its own type name.
                    element.Add(XmlTypes.IsSimple(itemType)
                        ? new XElement(XmlTypes.ElementName(item.GetType()), XmlTypes.Format(item))
                        : Write(item));
                }
                return;
            }
            if (XmlTypes.IsSimple(type))
            {
                element.Value = XmlTypes.Format(value);
                return;
            }

            // Only names are gathered here. Where a base and a derived type both declare a name,
            // Distinct keeps it once, and FindMember then picks the most derived member.
            var names = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name)
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name)).Distinct();
            foreach (string name in names)
            {
                MemberInfo member = XmlTypes.FindMember(type, name);
                // A member is written only if it has both a public setter and a public getter.
                // Set-only properties are skipped, as are readonly fields and [XmlIgnore] members.
                if (member == null || !XmlTypes.CanWrite(member)
                    || (member is PropertyInfo && ((PropertyInfo)member).GetGetMethod() == null))
                    continue;
                object memberValue = XmlTypes.GetValue(member, value);
                if (memberValue == null)
                    continue;
                Type memberType = XmlTypes.MemberType(member);
                if (XmlTypes.IsSimple(memberType))
                {
                    element.SetAttributeValue(member.Name, XmlTypes.Format(memberValue));
                    continue;
                }
                var child = new XElement(member.Name);
                // If the runtime type matches the declared type, or the declared type is a
                // collection, the child element holds the content directly. Otherwise the child
                // wraps a full element named after the runtime type. For example, a member
                // declared as Shape that holds a Circle becomes <Member><Circle .../></Member>.
                if (memberValue.GetType() == memberType || XmlTypes.GetItemType(memberType) != null)
                    WriteContent(child, memberValue);
                else
                    child.Add(Write(memberValue));
                element.Add(child);
            }
        }
    }
}
