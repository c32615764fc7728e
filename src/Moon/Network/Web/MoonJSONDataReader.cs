/*
 * Data is a fresh copy of the first dataLength bytes passed in, e.g. 10 of a 1024-byte buffer, or
 * null when none were passed.
 */
namespace Moon.Network.Web
{
    public class MoonJSONDataReader : AttributesBasedDataReader
    {
        byte[] m_data;
        int m_dataLength;
        public int DataLength => m_dataLength;
        public MoonJSONDataReader() { }
        public MoonJSONDataReader(byte[] data, int dataLength)
        {
            m_data = data;
            m_dataLength = dataLength;
        }
        public override byte[] Data => m_data?[..m_dataLength];
    }
}
