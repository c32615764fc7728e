using System.IO.Compression;

namespace Moon.Network.Web
{
    public class KustoDataReader : AttributesBasedDataReader
    {
        string m_query;
        public KustoDataReader() { }
        /// <summary>
        /// Overload that takes a query string.
        /// </summary>
        public KustoDataReader(string query) { }
        public override byte[] Data => null;
    }
}
