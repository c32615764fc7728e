using System;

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
    }
}
