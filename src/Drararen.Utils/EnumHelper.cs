/*
 * Counts an enum's members as its public static fields, which are exactly its named constants.
 * Throws ArgumentException when T isn't an enum.
 */
using System;


using System.Reflection;

namespace Drararen.Utils
{
    public class EnumHelper
    {
        public static int GetEnumLength<T>()
        {
            Type type = typeof(T);
            if (!type.IsEnum)
                throw new ArgumentException("Type '" + type.Name + "' is not an enum");

            FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
            return fields.Length;
        }
    }
}
