using System.Collections.Generic;
using System.Text.Json;

namespace Moon.JsonBuilder
{
    /// <summary>
    /// Holds one JSON value; ToString gives its JSON text.
    /// </summary>
    public class Slot
    {
        Object m_object;

        public static Object CreateObject() { return new Object(); }
        public void SetObject(Object obj) { m_object = obj; }
        public override string ToString() { return m_object == null ? "null" : m_object.ToString(); }
    }

    public class Object
    {
        readonly Dictionary<string, object> m_members = new Dictionary<string, object>();

        public void Add(string key, string value) { m_members[key] = value; }
        public void Add(string key, int value) { m_members[key] = value; }
        public override string ToString() { return JsonSerializer.Serialize(m_members); }
    }
}
