using System;


using System.Reflection;

namespace Drararen.Utils
{
    public class EnumHelper
    {
        public static int GetEnumLength<T>()
        {
            Type t1 = typeof(T);
            if (!t1.IsEnum)
                throw new ArgumentException("Type '" + t1.Name + "' is not an enum");

            FieldInfo[] fields = t1.GetFields(BindingFlags.Static | BindingFlags.Public);
            return fields.Length;
        }
    }
}
