/*
 * Base types for telemetry calls. Requests are JSON POSTs carrying the shared telemetry headers.
 * The callback hands itself to a fresh parser as the result target, or keeps the error.
 */
using System;

using Moon.Network.Web;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetryCallback : RequestCallback
    {
        public MoonTelemetryCallback () { }
        public SwaggerJSONParser Parser => new SwaggerJSONParser();
        public Exception Error { get; private set; }

        public override void OnResult(byte[] data)
        {
            var parser = Parser;
            parser.SetResult(this);
            parser.Parse(data);
        }

        public override void OnError(Exception e) { Error = e; }
    }

    public abstract class MoonTelemetryRequest<T> : Request<T> where T : IRequestCallback, new()
    {
        public MoonTelemetryRequest()
        {
            Method = Method.POST;
            // HEADERS is filled by MoonTelemetryWebConfig.Init, so a request built before Init
            // gets null headers.
            Headers = MoonTelemetryWebConfig.HEADERS;
            DataReader = new JSONDataReader();
        }
    }
}
