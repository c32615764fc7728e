using System;
using System.Collections.Generic;
using System.Reflection;

namespace Moon.Network.Web
{
    /// <summary>
    /// Fills a callback's Param fields from a JSON reply. SetResult must come before Parse.
    /// </summary>
    public class JSONDataWriter : IDataWriter
    {
        IRequestCallback m_result;

        public void SetResult(IRequestCallback result) { m_result = result; }
        public void Parse(byte[] data) { }
        public void Parse(object data, ref object holder) { }
        public void Parse(Dictionary<string, object> data, ref object holder) { }
        /// <summary>
        /// Virtual so subclasses can change how raw JSON values become field types.
        /// </summary>
        public virtual object GetValue(object filedValue, Type type) { return null; }
        public FieldInfo GetFieldByName(string filedName, ref object holder) { return null; }
        protected object GetDefaultValue(Type t) { return null; }
    }
}
