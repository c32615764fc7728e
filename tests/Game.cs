using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Moon.Network.Web;
using Moon.Telemetry.Web;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in server, started once in this process, and the game started against it as the example starts it.
/// </summary>
static class Game
{
    public static readonly StandInServer Server;
    public static readonly string Url;
    public static readonly List<string> Logs = new List<string>();

    static Game()
    {
        Url = "http://127.0.0.1:" + FreePort();
        Server = new StandInServer(int.Parse(Url.Split(':')[2]));
        Server.Start();
        Application.logMessageReceived += (message, stackTrace, type) => { lock (Logs) Logs.Add(message); };
        Program.Start(Url, WebImpl.WebClient);
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Runs frames until the condition holds or the time is up; returns the condition.
    /// </summary>
    public static bool FramesUntil(Func<bool> condition, double seconds = 20)
    {
        for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(seconds); Thread.Sleep(10))
        {
            if (condition())
                return true;
            Program.Frame();
        }
        return condition();
    }

    public static int Received(string text)
    {
        lock (Server.Events)
            return Server.Events.Count(e => e.Contains(text));
    }

    public static bool Logged(string text)
    {
        lock (Logs)
            return Logs.Any(l => l != null && l.Contains(text));
    }

    public static T Send<T>(Request<T> request, WebImpl impl, string url = null) where T : IRequestCallback, new()
    {
        T result = default;
        using (var done = new ManualResetEventSlim())
        {
            request.Send(new ServerCommunicator(url ?? Url, impl), callback => { result = callback; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        }
        return result;
    }
}
