using System;
using System.Collections.Generic;
using System.Reflection;

namespace Moon.Network.Web
{
    /// <summary>
    /// Marks a field for the wire. Name is the JSON key, so renaming the field keeps the format.
    /// </summary>
    public class ParamAttribute : Attribute
    {
        private string m_name;
        public ParamAttribute(string name) { m_name = name; }
        public string Name => m_name;

        /// <summary>
        /// The fields of type and of its base types, private ones included, that carry a Param.
        /// </summary>
        public static IEnumerable<FieldInfo> FieldsOf(Type type)
        {
            for (; type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsDefined(typeof(ParamAttribute)))
                        yield return field;
        }
    }
}
