/*
 * Reads a named instance field, public or not, from the object's runtime type through reflection
 * and casts the value to T.
 */
using System.Reflection;
using Microsoft.Xna.Framework;

namespace MeIsland.Helpers
{
    public static class ReflectionHelper
    {
        public static T GetFieldValue<T>(object obj, string fieldName)
        {
            var type = obj.GetType();
            var fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)fieldInfo.GetValue(obj);
        }
    }
}
