// Stand-in for the BestHTTP client, which no package serves: only the members that
// Moon.Network.Web.BestHTTPRequest calls, doing real HTTP through System.Net.Http. The finished callback
// runs on a pool thread once the reply, or the error, is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post, Put, Delete }

    public enum HTTPRequestStates { Initial, Processing, Finished, Error, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest request, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public byte[] Data { get; internal set; }
    }

    public static class HTTPManager
    {
        static HttpClient s_client;

        public static void Setup()
        {
            lock (typeof(HTTPManager))
                s_client ??= new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        public static void OnQuit()
        {
            lock (typeof(HTTPManager))
            {
                s_client?.Dispose();
                s_client = null;
            }
        }

        internal static HttpClient Client { get { Setup(); return s_client; } }
    }

    public class HTTPRequest
    {
        readonly HttpRequestMessage m_message;
        readonly OnRequestFinishedDelegate m_callback;
        readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            m_message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            m_callback = callback;
        }

        public byte[] RawData { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value)
        {
            m_headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            Task.Run(Run);
            return this;
        }

        async Task Run()
        {
            HTTPResponse response = null;
            if (RawData != null)
                m_message.Content = new ByteArrayContent(RawData);
            foreach (var header in m_headers)
                if (!m_message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    m_message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                using (var timeout = new System.Threading.CancellationTokenSource(Timeout))
                using (var reply = await HTTPManager.Client.SendAsync(m_message, timeout.Token))
                    response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Data = await reply.Content.ReadAsByteArrayAsync() };
                State = HTTPRequestStates.Finished;
            }
            catch (OperationCanceledException e)
            {
                State = HTTPRequestStates.TimedOut;
                Exception = e;
            }
            catch (Exception e)
            {
                State = HTTPRequestStates.Error;
                Exception = e;
            }
            m_callback(this, response);
        }
    }
}
