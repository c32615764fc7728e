using Moon.Network.Web;
using System.IO.Compression;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetrySendRequest : MoonTelemetryRequest<MoonTelemetrySendCallback>
    {
        string PATH;
        /// <summary>
        /// The body key is "events", not the field name.
        /// </summary>
        [Param("events")]
        byte[] m_events;

        public byte[] Compress(byte[] rawData) { return null; }
    }
}
