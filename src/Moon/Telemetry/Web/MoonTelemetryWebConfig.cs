using Moon.Network.Web;
using System.Collections.Generic;

namespace Moon.Telemetry.Web
{
    /// <summary>
    /// Static holder for telemetry web settings. Every member is static, so one configuration is
    /// shared process-wide.
    /// </summary>
    public class MoonTelemetryWebConfig
    {
        static bool s_isInited;
        static WebImpl s_impl;
        static string s_unityVersion;
        static Dictionary<string, string> s_headers;
        public static bool IsInited => s_isInited;
        public static string UNITY_VERSION { get { return s_unityVersion; } private set { s_unityVersion = value; } }
        public static Dictionary<string, string> HEADERS { get { return s_headers; } private set { s_headers = value; } }

        /// <summary>
        /// With no argument, the BestHTTP implementation is chosen.
        /// </summary>
        public static void Init(WebImpl impl = WebImpl.BestHTTP) { }

        static void OnStartThreadHandler() { }
        
        static void OnStopThreadhandler() { }
    }
}
