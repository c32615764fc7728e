/*
 * Declares the contracts for web requests. An IServerCommunicator sends an IRequest, which
 * supplies its path, HTTP method, headers and an IDataReader for its body, creates an
 * IRequestCallback to receive the WebResponse, and is later given that callback through Finish.
 * IWebRequest is the transport side: it takes a URL, data, parameters and headers, then sends them
 * and reports the response through a callback. IDataWriter parses response bytes into a callback.
 */
using System;
using System.Collections.Generic;
using Moon.Network.Web;
using Moon.JsonBuilder;

namespace Moon.Network.Web
{
    public interface IServerCommunicator
    {
        void Send(IRequest request);
    }
    
    public interface IWebRequest
    {
        void SetURL(string url);
        void SetData(byte[] data);
        void AddParam(string key, string value);
        /// <summary>
        /// The value defaults to null, so a header can be added with only a key.
        /// </summary>
        void AddHeader(string key, string value = null);
        void Send(Method method, Action<WebResponse> callback);
        /// <summary>
        /// Timeout is paired with HasTimeout, which tells whether Timeout applies.
        /// </summary>
        bool HasTimeout { get; }
        float Timeout { get; }
    }
    
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE,
        UNDEFINED
    }
    
    public interface IRequest
    {
        string Path { get; }
        Method Method{ get; }
    
        IDataReader DataReader { get; }
        Dictionary<string, string> Headers { get; }
    
        IRequestCallback CreateRequestCallbackObject();
    
        void Finish(IRequestCallback callback);
    }
    
    public interface IRequestCallback
    {
        void SetResponse(WebResponse response);
        IRequest Request { get; set; }
    }
    
    public interface IDataReader
    {
        void SetRequest(IRequest request);
    
        byte[] Data { get; }
        Dictionary<string, object> Body { get; }
    }
    
    public interface IDataWriter
    {
        void SetResult(IRequestCallback result);
        void Parse(byte[] data);
    }
}
