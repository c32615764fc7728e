using System.Collections.Generic;

namespace Moon.Network.Web
{
    /// <summary>
    /// Base for readers that build a body dictionary from a request's Param fields. Subclasses
    /// choose the byte encoding through Data.
    /// </summary>
    public abstract class AttributesBasedDataReader : IDataReader
    {
        protected IRequest m_request;
        protected Dictionary<string, object> m_body;
        bool m_ignoreNullValues;
        public bool IgnoreNullValues { get { return m_ignoreNullValues; } set { m_ignoreNullValues = value; } }
        public abstract byte[] Data { get; }
        public Dictionary<string, object> Body => null;

        /// <summary>
        /// The body comes from this request, so set it before reading Data.
        /// </summary>
        public void SetRequest(IRequest request) { m_request = request; }
        protected virtual void CreateBody() { }
        private void AddToBody(string key, object value) { }
    }
}
