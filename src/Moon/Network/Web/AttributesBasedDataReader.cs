/*
 * Turns the Param-tagged fields of a request into a name-to-value dictionary that subclasses
 * serialize for Data. SetRequest must come first, since CreateBody reads that request's field
 * values by reflection.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Moon.Network.Web
{
    public abstract class AttributesBasedDataReader : IDataReader
    {
        protected IRequest m_request;
        protected Dictionary<string, object> m_body;
        bool m_ignoreNullValues;
        public bool IgnoreNullValues { get { return m_ignoreNullValues; } set { m_ignoreNullValues = value; } }
        public abstract byte[] Data { get; }
        public Dictionary<string, object> Body => m_body;

        public void SetRequest(IRequest request) { m_request = request; }
        protected virtual void CreateBody()
        {
            m_body = new Dictionary<string, object>();
            // Derived-type fields are listed before base-type ones. If two fields share a Param
            // name, the base field's value is written last and overwrites the other.
            foreach (var field in ParamAttribute.FieldsOf(m_request.GetType()))
                AddToBody(field.GetCustomAttribute<ParamAttribute>().Name, field.GetValue(m_request));
        }

        private void AddToBody(string key, object value)
        {
            if (value != null || !m_ignoreNullValues)
                m_body[key] = value;
        }
    }
}
