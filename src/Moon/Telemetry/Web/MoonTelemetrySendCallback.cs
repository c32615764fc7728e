/*
 * Send callback exposing the response's "status" Param as Status, with parsing done by the base
 * callback.
 */
using Moon.Network.Web;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetrySendCallback : MoonTelemetryCallback
    {
        [Param("status")]
		public string Status;

        public override void OnResult(byte[] data) { base.OnResult(data); }
    }
}
