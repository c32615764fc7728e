/*
 * Serializes the set request's current Param fields as a JSON object, rebuilding the body on every
 * Data read.
 */
using System.Text.Json;

namespace Moon.Network.Web
{
    public class JSONDataReader : AttributesBasedDataReader
    {
        public JSONDataReader() { }
        public override byte[] Data
        {
            get
            {
                CreateBody();
                return JsonSerializer.SerializeToUtf8Bytes(m_body);
            }
        }
    }
}
