// The start: it does the engine's part (the [RuntimeInitializeOnLoadMethod] methods, each frame's Update
// of the live components, Application.quitting at the end) and what a game does at start. Each line of
// standard input becomes one ReportedAssert telemetry event.
// Usage: dotnet run --project example -- http://127.0.0.1:5080 [WebClient|BestHTTP] < lines.txt
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Moon.Telemetry.Web;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    const BindingFlags AnyMethod = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Start(string serverUrl, WebImpl impl)
    {
        foreach (var type in typeof(MoonTelemetry).Assembly.GetTypes())
            foreach (var method in type.GetMethods(AnyMethod))
                if (method.IsStatic && method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    method.Invoke(null, null);

        MoonTelemetryWebConfig.SERVER_URL = serverUrl;
        MoonTelemetryWebConfig.Init(impl);
        MoonTelemetry.AllowTelemetry = true;
        MoonTelemetry.StartThread();
    }

    /// <summary>
    /// One frame: the engine calls Update on every live component.
    /// </summary>
    public static void Frame()
    {
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            behaviour.GetType().GetMethod("Update", AnyMethod)?.Invoke(behaviour, null);
    }

    public static void Main(string[] args)
    {
        Start(args[0], args.Length > 1 ? Enum.Parse<WebImpl>(args[1]) : WebImpl.BestHTTP);
        for (string line; (line = Console.ReadLine()) != null;)
            MoonTelemetry.Send(new ReportedAssert { Test = line });

        for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(3); Thread.Sleep(16))
            Frame();
        Application.Quit();

        Console.WriteLine("TotalSends: " + MoonTelemetry.TotalSends);
        foreach (var code in MoonTelemetry.ResponseCodesCount)
            Console.WriteLine("Response " + code.Key + ": " + code.Value);
    }
}
