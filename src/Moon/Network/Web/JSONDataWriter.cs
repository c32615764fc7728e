/*
 * Fills the Param-tagged fields of a result object from a JSON response, matching JSON keys to
 * Param names rather than field names. The bytes become a JsonElement, then a dictionary whose
 * values are still JsonElements. GetValue converts each value to its field's type and recurses
 * back into Parse for nested objects. Keys with no matching field are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Moon.Network.Web
{
    public class JSONDataWriter : IDataWriter
    {
        IRequestCallback m_result;

        public void SetResult(IRequestCallback result) { m_result = result; }
        public void Parse(byte[] data)
        {
            object holder = m_result;
            Parse(JsonSerializer.Deserialize<JsonElement>(data), ref holder);
        }

        public void Parse(object data, ref object holder)
        {
            Parse(((JsonElement)data).Deserialize<Dictionary<string, object>>(), ref holder);
        }

        public void Parse(Dictionary<string, object> data, ref object holder)
        {
            foreach (var pair in data)
            {
                var field = GetFieldByName(pair.Key, ref holder);
                if (field != null)
                    field.SetValue(holder, GetValue(pair.Value, field.FieldType));
            }
        }

        public virtual object GetValue(object fieldValue, Type type)
        {
            var element = (JsonElement)fieldValue;
            switch (element.ValueKind)
            {
                case JsonValueKind.Null:
                    // Null gives the type's default, e.g. 0 for int and null for string.
                    return GetDefaultValue(type);
                case JsonValueKind.Object:
                    var nested = Activator.CreateInstance(type);
                    Parse(element, ref nested);
                    return nested;
                case JsonValueKind.Array:
                    // The item type is the first generic argument, so the JSON array [1,2] into a
                    // List<int> fills a new list, with each item converted through GetValue.
                    var itemType = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in element.EnumerateArray())
                        list.Add(GetValue(item, itemType));
                    return list;
                default:
                    return element.Deserialize(type);
            }
        }

        public FieldInfo GetFieldByName(string fieldName, ref object holder)
        {
            // Derived-type fields are searched first, so the first field with that Param name
            // wins.
            return ParamAttribute.FieldsOf(holder.GetType()).FirstOrDefault(field => field.GetCustomAttribute<ParamAttribute>().Name == fieldName);
        }

        protected object GetDefaultValue(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
    }
}
