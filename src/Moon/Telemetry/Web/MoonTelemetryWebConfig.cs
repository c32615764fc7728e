/*
 * Holds the static settings that telemetry requests share and ties the server connection to the
 * telemetry thread's lifetime. Init must run first: it fills the headers that requests read from
 * HEADERS and subscribes the start and stop handlers. On thread start, a communicator is built for
 * SERVER_URL with the chosen web implementation, and on stop it is dropped.
 */
using BestHTTP;
using Moon.Network.Web;
using System.Collections.Generic;
using UnityEngine;

namespace Moon.Telemetry.Web
{
    public class MoonTelemetryWebConfig
    {
        static bool s_isInited;
        static WebImpl s_impl;
        static string s_unityVersion;
        static Dictionary<string, string> s_headers;
        static string s_serverUrl;
        static IServerCommunicator s_communicator;
        public static bool IsInited => s_isInited;
        public static string UNITY_VERSION { get { return s_unityVersion; } private set { s_unityVersion = value; } }
        public static Dictionary<string, string> HEADERS { get { return s_headers; } private set { s_headers = value; } }
        /// <summary>
        /// The telemetry server's base address, such as http://127.0.0.1:5080; the game sets it before StartThread.
        /// </summary>
        public static string SERVER_URL { get { return s_serverUrl; } set { s_serverUrl = value; } }
        /// <summary>
        /// Set up by OnStartThread and released by OnStopThread.
        /// </summary>
        public static IServerCommunicator Communicator => s_communicator;

        public static void Init(WebImpl impl = WebImpl.BestHTTP)
        {
            s_impl = impl;
            UNITY_VERSION = Application.unityVersion;
            HEADERS = new Dictionary<string, string> { { "Content-Type", "application/json" }, { "X-Unity-Version", UNITY_VERSION } };
            // Later calls still refresh the implementation and headers but return before
            // subscribing again, so the handlers are added only once.
            if (s_isInited)
                return;
            s_isInited = true;
            MoonTelemetry.OnStartThread += OnStartThreadHandler;
            MoonTelemetry.OnStopThread += OnStopThreadHandler;
        }

        static void OnStartThreadHandler()
        {
            if (s_impl == WebImpl.BestHTTP)
                HTTPManager.Setup();
            s_communicator = new ServerCommunicator(SERVER_URL, s_impl);
        }
        
        static void OnStopThreadHandler()
        {
            s_communicator = null;
            // Teardown uses the current s_impl, so an Init with another implementation while the
            // thread runs changes which cleanup is done.
            if (s_impl == WebImpl.BestHTTP)
                HTTPManager.OnQuit();
        }
    }
}
