// Stand-in for the game's servers, not the real services; it listens on 127.0.0.1 only. It plays the
// telemetry server (un-gzips each batch, prints each event and answers {"status":"ok"}), the replay
// server (replays kept in memory) and the sign-in service (answers a token made from the client id).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class StandInServer
{
    readonly HttpListener m_listener = new HttpListener();
    readonly Dictionary<string, JsonElement> m_replays = new Dictionary<string, JsonElement>();

    /// <summary>
    /// Every telemetry event received, as its JSON text.
    /// </summary>
    public readonly List<string> Events = new List<string>();

    public StandInServer(int port)
    {
        m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static void Main(string[] args)
    {
        new StandInServer(int.Parse(args[0])).Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        m_listener.Start();
        new Thread(() =>
        {
            while (m_listener.IsListening)
            {
                try { Answer(m_listener.GetContext()); }
                catch (HttpListenerException) { }
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() { m_listener.Close(); }

    void Answer(HttpListenerContext context)
    {
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        string method = context.Request.HttpMethod;
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        int status = 200;
        object reply = new { status = "ok" };
        lock (m_replays)
        {
            try
            {
                if (path.EndsWith("/oauth2/token"))
                    reply = new { access_token = Token(HttpUtility.ParseQueryString(body)["client_id"]) };
                else if (path == "/api/events")
                    Receive(JsonDocument.Parse(body).RootElement.GetProperty("events").GetBytesFromBase64());
                else if (path == "/api/status")
                    reply = new { status = "ok", replays = m_replays.Count };
                else if (path == "/api/replay/" && method == "POST")
                {
                    var replay = JsonDocument.Parse(body).RootElement.Clone();
                    m_replays[replay.GetProperty("player").GetString()] = replay;
                }
                else if (path == "/api/replay/")
                    reply = new { replays = m_replays.Values.ToList() };
                else if (path.StartsWith("/api/replay/") && m_replays.TryGetValue(path.Substring("/api/replay/".Length), out var found))
                {
                    if (method == "DELETE")
                        m_replays.Remove(path.Substring("/api/replay/".Length));
                    else
                        reply = found;
                }
                else
                {
                    status = 404;
                    reply = new { status = "not found" };
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = new { status = e.Message };
            }
        }
        var data = JsonSerializer.SerializeToUtf8Bytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(data, 0, data.Length);
        context.Response.Close();
    }

    void Receive(byte[] gzipBatch)
    {
        var batch = new MemoryStream();
        using (var gzip = new GZipStream(new MemoryStream(gzipBatch), CompressionMode.Decompress))
            gzip.CopyTo(batch);
        foreach (var element in JsonDocument.Parse(batch.ToArray()).RootElement.EnumerateArray())
        {
            Console.WriteLine(element.GetRawText());
            lock (Events)
                Events.Add(element.GetRawText());
        }
    }

    /// <summary>
    /// A JWT-like token (it begins with "ey", as the caller looks for) that carries the client id.
    /// </summary>
    static string Token(string clientId)
    {
        var claims = JsonSerializer.SerializeToUtf8Bytes(new { appid = clientId });
        return Convert.ToBase64String(claims).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
