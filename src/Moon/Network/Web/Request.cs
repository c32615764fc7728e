using System;
using System.Collections.Generic;

namespace Moon.Network.Web
{
    /// <summary>
    /// What an IWebRequest hands back: StatusCode is 0 and Error is set when nothing answered.
    /// </summary>
    public class WebResponse
    {
        public int StatusCode { get; set; }
        public byte[] Data { get; set; }
        public Exception Error { get; set; }
    }

    public abstract class RequestCallback : IRequestCallback
    {
        public IRequest Request { get; set; }
        public WebResponse Response { get; private set; }

        public void SetResponse(WebResponse response)
        {
            Response = response;
            if (response.Error == null && response.StatusCode >= 200 && response.StatusCode < 300)
                OnResult(response.Data);
            else
                OnError(response.Error ?? new Exception("The server answered " + response.StatusCode + "."));
        }

        public abstract void OnResult(byte[] data);
        public abstract void OnError(Exception e);
    }

    public abstract class Request<T> : IRequest where T : IRequestCallback, new()
    {
        Action<T> m_onFinish;

        public string Path { get; protected set; }
        public Method Method { get; protected set; }
        public IDataReader DataReader { get; protected set; }
        public Dictionary<string, string> Headers { get; protected set; } = new Dictionary<string, string>();

        public IRequestCallback CreateRequestCallbackObject() { return new T { Request = this }; }
        public void Finish(IRequestCallback callback) { m_onFinish?.Invoke((T)callback); }

        /// <summary>
        /// onFinish gets the callback, filled from the reply, once the reply is in.
        /// </summary>
        public void Send(IServerCommunicator communicator, Action<T> onFinish)
        {
            m_onFinish = onFinish;
            communicator.Send(this);
        }
    }

    public abstract class SwaggerRequest<T> : Request<T> where T : IRequestCallback, new()
    {
        protected SwaggerRequest()
        {
            DataReader = new JSONDataReader();
            Headers.Add("Content-Type", "application/json");
        }
    }

    public class SwaggerJSONParser : JSONDataWriter { }
}
