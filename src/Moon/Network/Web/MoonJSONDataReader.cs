namespace Moon.Network.Web
{
    public class MoonJSONDataReader : AttributesBasedDataReader
    {
        byte[] m_data;
        int m_dataLength;
        public int DataLength { get; }
        public MoonJSONDataReader() { }
        /// <summary>
        /// dataLength marks how many bytes of data are valid.
        /// </summary>
        public MoonJSONDataReader(byte[] data, int dataLength) { }
        public override byte[] Data => null;
    }
}
