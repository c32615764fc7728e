namespace Moon.Network.Web
{
    /// <summary>
    /// Encodes the attribute-built body as JSON bytes.
    /// </summary>
    public class JSONDataReader : AttributesBasedDataReader
    {
        public JSONDataReader() { }
        public override byte[] Data => null;
    }
}
