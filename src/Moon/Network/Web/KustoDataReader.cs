/*
 * Builds a JSON body for Data. With no query it serializes the request's Param fields. Given a
 * query, it sends only "db" from MoonTelemetryKustoWebConfig.InitialCatalog and "csl" with the
 * query, and ignores the request fields.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.Json;

namespace Moon.Network.Web
{
    public class KustoDataReader : AttributesBasedDataReader
    {
        string m_query;
        public KustoDataReader() { }
        public KustoDataReader(string query) { m_query = query; }
        public override byte[] Data
        {
            get
            {
                if (m_query == null)
                    CreateBody();
                else
                    m_body = new Dictionary<string, object> { { "db", MoonTelemetryKustoWebConfig.InitialCatalog }, { "csl", m_query } };
                return JsonSerializer.SerializeToUtf8Bytes(m_body);
            }
        }
    }
}
