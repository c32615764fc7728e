using System;

using Moon.Network.Web;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetryCallback : RequestCallback
    {
        public MoonTelemetryCallback () { }
        public SwaggerJSONParser Parser => null;

        public override void OnResult(byte[] data) { }

        public override void OnError(Exception e) { }
    }

    /// <summary>
    /// T needs a public parameterless constructor, so a callback can be created without arguments.
    /// </summary>
    public abstract class MoonTelemetryRequest<T> : Request<T> where T : IRequestCallback, new()
    {
        public MoonTelemetryRequest() { }
    }
}
