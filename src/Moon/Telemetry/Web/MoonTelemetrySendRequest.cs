/*
 * POSTs to /api/events with the gzip-compressed batch as the "events" body entry, which
 * System.Text.Json writes as a Base64 string.
 */
using Moon.Network.Web;
using System.IO;
using System.IO.Compression;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetrySendRequest : MoonTelemetryRequest<MoonTelemetrySendCallback>
    {
        string PATH;
        [Param("events")]
        byte[] m_events;

        public MoonTelemetrySendRequest(byte[] batch)
        {
            PATH = "/api/events";
            Path = PATH;
            m_events = Compress(batch);
        }

        public byte[] Compress(byte[] rawData)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(rawData, 0, rawData.Length);
            // Read only after the gzip stream is disposed, which writes its final block; ToArray
            // still works on the closed MemoryStream.
            return output.ToArray();
        }
    }
}
