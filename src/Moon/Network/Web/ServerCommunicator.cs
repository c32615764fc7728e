using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BestHTTP;
using Moon.Telemetry.Web;

namespace Moon.Network.Web
{
    /// <summary>
    /// Sends requests to one server through the web implementation that impl names.
    /// </summary>
    public class ServerCommunicator : IServerCommunicator
    {
        string m_serverUrl;
        WebImpl m_impl;

        public ServerCommunicator(string serverUrl, WebImpl impl)
        {
            m_serverUrl = serverUrl;
            m_impl = impl;
        }

        public void Send(IRequest request)
        {
            IWebRequest webRequest = m_impl == WebImpl.BestHTTP ? new BestHTTPRequest() : new WebClientRequest();
            webRequest.SetURL(m_serverUrl + request.Path);
            if (request.DataReader != null && (request.Method == Method.POST || request.Method == Method.PUT))
            {
                request.DataReader.SetRequest(request);
                webRequest.SetData(request.DataReader.Data);
            }
            foreach (var header in request.Headers)
                webRequest.AddHeader(header.Key, header.Value);
            webRequest.Send(request.Method, response =>
            {
                var callback = request.CreateRequestCallbackObject();
                callback.SetResponse(response);
                request.Finish(callback);
            });
        }
    }

    public abstract class WebRequestBase : IWebRequest
    {
        protected string m_url;
        protected byte[] m_data;
        protected Dictionary<string, string> m_headers = new Dictionary<string, string>();

        public float Timeout { get; set; } = 30f;
        public bool HasTimeout => Timeout > 0;

        public void SetURL(string url) { m_url = url; }
        public void SetData(byte[] data) { m_data = data; }
        public void AddParam(string key, string value)
        {
            m_url += (m_url.Contains('?') ? "&" : "?") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value);
        }
        public void AddHeader(string key, string value = null) { m_headers[key] = value; }
        public abstract void Send(Method method, Action<WebResponse> callback);
    }

    /// <summary>
    /// WebImpl.WebClient: System.Net, answered on the calling thread.
    /// </summary>
    public class WebClientRequest : WebRequestBase
    {
        public override void Send(Method method, Action<WebResponse> callback)
        {
            var response = new WebResponse();
            try
            {
                var request = WebRequest.CreateHttp(m_url);
                request.Method = method.ToString();
                if (HasTimeout)
                    request.Timeout = (int)(Timeout * TimeSpan.MillisecondsPerSecond);
                foreach (var header in m_headers)
                    request.Headers[header.Key] = header.Value;
                if (m_data != null)
                    using (var stream = request.GetRequestStream())
                        stream.Write(m_data, 0, m_data.Length);
                using (var reply = (HttpWebResponse)request.GetResponse())
                    Read(reply, response);
            }
            catch (WebException e) when (e.Response is HttpWebResponse reply)
            {
                Read(reply, response);
            }
            catch (Exception e)
            {
                response.Error = e;
            }
            callback(response);
        }

        static void Read(HttpWebResponse reply, WebResponse response)
        {
            var body = new MemoryStream();
            reply.GetResponseStream().CopyTo(body);
            response.StatusCode = (int)reply.StatusCode;
            response.Data = body.ToArray();
        }
    }

    /// <summary>
    /// WebImpl.BestHTTP: the BestHTTP client, answered on its own thread.
    /// </summary>
    public class BestHTTPRequest : WebRequestBase
    {
        public override void Send(Method method, Action<WebResponse> callback)
        {
            var httpMethod = Enum.Parse<HTTPMethods>(method.ToString(), true);
            var request = new HTTPRequest(new Uri(m_url), httpMethod, (finished, reply) => callback(new WebResponse
            {
                StatusCode = reply == null ? 0 : reply.StatusCode,
                Data = reply?.Data,
                Error = finished.Exception,
            }));
            if (HasTimeout)
                request.Timeout = TimeSpan.FromSeconds(Timeout);
            request.RawData = m_data;
            foreach (var header in m_headers)
                request.AddHeader(header.Key, header.Value);
            request.Send();
        }
    }
}
