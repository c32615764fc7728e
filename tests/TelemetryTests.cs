using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;

public class TelemetryTests
{
    class Faulty : MoonTelemetryEvent
    {
        public override string Name => "Faulty";
        public override void SynchronousInitialize() { }
        public override void AsynchronousInitialize() { }
        protected override void SerializeToObject(Moon.JsonBuilder.Object obj) { throw new InvalidOperationException("faulty event"); }
    }

    class Unmigrated : IDataEvent { }

    public TelemetryTests()
    {
        Assert.NotNull(Game.Url);
    }

    static ReportedAssert Event(string test) { return new ReportedAssert { Test = test }; }

    [Theory]
    [InlineData("WebClient")]
    [InlineData("BestHTTP")]
    public void ExampleSendsEachLineAsOneEvent(string impl)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var argument in new[] { typeof(Program).Assembly.Location, Game.Url, impl })
            start.ArgumentList.Add(argument);
        using (var example = Process.Start(start))
        {
            example.StandardInput.Write("example " + impl + " 1\nexample " + impl + " 2\nexample " + impl + " 3\n");
            example.StandardInput.Close();
            Assert.Contains("Response 200:", example.StandardOutput.ReadToEnd());
            example.WaitForExit();
        }
        List<JsonElement> events;
        lock (Game.Server.Events)
            events = Game.Server.Events.Where(e => e.Contains("example " + impl)).Select(e => JsonDocument.Parse(e).RootElement).ToList();
        Assert.Equal(new[] { "1", "2", "3" }, events.Select(e => e.GetProperty("body").GetProperty("Test").GetString().Split(' ')[2]));
        var sequenceIds = events.Select(e => e.GetProperty("sequenceId").GetInt32()).ToList();
        Assert.Equal(sequenceIds.OrderBy(id => id).Distinct(), sequenceIds);
    }

    [Fact]
    public void SendReachesTheServerInABatch()
    {
        MoonTelemetry.Send(Event("sent event"));
        Assert.True(Game.FramesUntil(() => Game.Received("sent event") == 1));
        Assert.Contains(Game.Server.Events, e => e.Contains("\"name\":\"ReportedAssert\"") && e.Contains("sent event"));
        Assert.True(MoonTelemetry.PostDataQueueMaxCount >= 1 && MoonTelemetry.PendingEventsMaxCount >= 1);
    }

    [Fact]
    public void GateDropsAndProxyTakesEvents()
    {
        var proxied = new List<MoonTelemetryEvent>();
        MoonTelemetry.AllowTelemetry = false;
        MoonTelemetry.Send(Event("gated event"));
        MoonTelemetry.AllowTelemetry = true;
        PlayFabSendingProxy.NewPostImpl = true;
        PlayFabSendingProxy.Proxy = proxied.Add;
        MoonTelemetry.Send(Event("proxied event"));
        PlayFabSendingProxy.NewPostImpl = false;
        PlayFabSendingProxy.Proxy = null;

        MoonTelemetry.Send(Event("after gate"));
        Assert.True(Game.FramesUntil(() => Game.Received("after gate") == 1));
        Assert.Equal(0, Game.Received("gated event") + Game.Received("proxied event"));
        Assert.Equal("proxied event", ((ReportedAssert)Assert.Single(proxied)).Test);
    }

    [Fact]
    public void FailedSendIsRetriedCountedAndLogged()
    {
        MoonTelemetry.ResponseCodesCount.TryGetValue(500, out int before);
        int sendsBefore = MoonTelemetry.TotalSends;
        MoonTelemetry.DEBUG_RESPONSE_CODE = 500;
        try
        {
            MoonTelemetry.Send(Event("failing event"));
            Assert.True(Game.FramesUntil(() => MoonTelemetry.ResponseCodesCount.GetValueOrDefault(500) - before == 4));
            Assert.False(Game.FramesUntil(() => MoonTelemetry.ResponseCodesCount.GetValueOrDefault(500) - before > 4, 3));
        }
        finally
        {
            MoonTelemetry.DEBUG_RESPONSE_CODE = 0;
        }
        Assert.Equal(4, MoonTelemetry.TotalSends - sendsBefore);
        Assert.True(Game.Logged("answered 500 to try 4"));
        Assert.True(Game.Logged("failing event"));
    }

    [Fact]
    public void ThreadExceptionsAreListedOnce()
    {
        var exceptions = new List<string>();
        MoonTelemetry.Send(new Faulty());
        Assert.True(Game.FramesUntil(() => { exceptions.AddRange(MoonTelemetry.GetAndClearExceptions()); return exceptions.Any(e => e.Contains("faulty event")); }));
        Assert.DoesNotContain(MoonTelemetry.GetAndClearExceptions(), e => e.Contains("faulty event"));
    }

    [Fact]
    public void QuitStopsTheThreadAndStartThreadResumes()
    {
        int starts = 0, stops = 0;
        Action onStart = () => starts++, onStop = () => stops++;
        MoonTelemetry.OnStartThread += onStart;
        MoonTelemetry.OnStopThread += onStop;
        try
        {
            Application.Quit();
            MoonTelemetry.StopThread();
            MoonTelemetry.Send(Event("while stopped"));
            Assert.False(Game.FramesUntil(() => Game.Received("while stopped") > 0, 1.5));

            MoonTelemetry.StartThread();
            MoonTelemetry.StartThread();
            Assert.True(Game.FramesUntil(() => Game.Received("while stopped") == 1));
        }
        finally
        {
            MoonTelemetry.OnStartThread -= onStart;
            MoonTelemetry.OnStopThread -= onStop;
        }
        Assert.Equal((1, 1), (starts, stops));
    }

    [Fact]
    public void LogReportAndBridgeEventsBecomeTelemetry()
    {
        Debug.LogError("[Log Report] boot failed");
        AnalyticsBridge.SendEvent(Event("bridged event"));
        AnalyticsBridge.SendEvent(new Unmigrated());
        Assert.True(Game.FramesUntil(() => Game.Received("bridged event") == 1));
        Assert.Equal(1, Game.Received("\"Test\":\"boot failed\""));
        Assert.True(Game.Logged("NOT MIGRATED 2018"));
    }

    [Fact]
    public void CleanNameKeepsLettersDigitsAndUnderscores()
    {
        Assert.Equal("Boot_failed42", MoonTelemetry.CleanName("Boot_ failed-42!"));
    }
}
