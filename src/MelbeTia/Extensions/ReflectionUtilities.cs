/*
 * Collects the fields of a type that carry a given attribute type. The flags argument picks which
 * fields are scanned, and each field is matched against the exact attribute type T.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelbeTia.Extensions
{
    /// <summary>
    /// ReflectionUtilities additional methods
    /// </summary>
    public static class ReflectionUtilities
    {
        /// <summary>
        /// BindingFlags.Default is zero, so it is treated as "no flags given" and the parameterless
        /// GetFields is used, which returns the public instance and static fields. Any other value
        /// is passed through as it stands.
        /// </summary>
        public static List<FieldInfo> GetFieldsWithAttributeFromType<T>(this Type classToInspect, BindingFlags reflectionFlags = BindingFlags.Default)
        {
            List<FieldInfo> retList = new List<FieldInfo>();

            FieldInfo[] fields;

            if (reflectionFlags == BindingFlags.Default)
            {
                fields = classToInspect.GetFields();
            }
            else
            {
                fields = classToInspect.GetFields(reflectionFlags);
            }

            foreach (FieldInfo fi in fields)
            {
                foreach (Attribute attr in Attribute.GetCustomAttributes(fi))
                {
                    // This is an exact type comparison, so an attribute that derives from T does
                    // not match.
                    if (attr.GetType() == typeof(T))
                    {
                        // This field has the specified attribute.
                        retList.Add(fi);
                        // Stops at the first match so that a field with several attributes is
                        // added only once.
                        break;
                    }
                }
            }

            return retList;
        }
    }
}
