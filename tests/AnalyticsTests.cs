using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

using Xunit;
using Assert = Xunit.Assert;

public class AnalyticsTests
{
    static DatadogMetricsEvent.Series Metric(ICompatibleDataEvent<DatadogEvent> evt, string metric, long point)
    {
        var series = Assert.Single(((DatadogMetricsEvent)evt.GetCompatibleEvent()).series);
        Assert.Equal(metric, series.metric);
        Assert.Equal(point, Assert.Single(series.PointsObject)[1]);
        return series;
    }

    [Fact]
    public void DataEventsConvertWithTagsAndPoints()
    {
        var regular = (DatadogRegularEvent)new GenericRegularEvent { LogType = LogType.Error, Message = "boom", Stacktrace = "at Boot()", Group = "Loader" }.GetCompatibleEvent();
        Assert.Equal(("boom", "[ERROR] - Loader"), (regular.aggregation_key, regular.title));
        Assert.Contains("[1.0]![Loader]", regular.text);
        Assert.Contains("at Boot()", regular.text);

        Assert.Equal(new[] { "scene:Main", "platform:LinuxEditor" }, Metric(new EditorSceneSaveEvent { SceneName = "Main", TimeTaken = 12 }, "editor.custom.sceneSaved", 12).tags);
        Assert.Equal(new[] { "assembly:Game", "platform:LinuxEditor" }, Metric(new AssemblyCompiledEvent { Assembly = "Game", TimeTaken = 7 }, "editor.custom.assemblyCompiled", 7).tags);
        Assert.Empty(Metric(new AssemblyReloadedEvent { TimeTaken = 5 }, "editor.custom.assemblyReloaded", 5).tags);
        Assert.Equal(new[] { "scene:Menu" }, Metric(new PlaymodeEnteredEvent { Scene = "Menu", TimeTaken = 3 }, "editor.custom.intoPlaymode", 3).tags);
    }

    [Fact]
    public void TagKeysWithSpaceOrColonAreRefused()
    {
        var regular = new DatadogRegularEvent("key", "title", "text").AddTag("bad key", "v").AddTag("bad:key", "v").AddTag("good", "v");
        Assert.Equal(new[] { "good:v" }, regular.tags);
        var metric = new DatadogMetricsEvent("m").AddTag("bad key", "v").AddTag("bad:key", "v").AddTag("good", "v");
        Assert.Equal(new[] { "good:v" }, metric.series[0].tags);
    }

    [Fact]
    public void PostQueuesEachEventOnceWithinTheThreshold()
    {
        var jobs = (HashSet<System.Threading.Thread>)typeof(Datadog).GetField("m_jobs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Datadog.Instance);
        int before = jobs.Count;
        var first = new DatadogRegularEvent("first", "title", "text");
        Datadog.Post(first);
        Datadog.Post(first);
        Datadog.Post(new DatadogRegularEvent("second", "title", "text"));
        Assert.Equal(2, jobs.Count - before);
    }

    [Fact]
    public void RevisionComesFromTheProvider()
    {
        ClientInformation.SetProvider(new ClientInformationProvider("r1234"));
        Assert.Equal("r1234", ClientInformation.Revision);
        Assert.Throws<UnityEngine.Assertions.AssertionException>(() => new ClientInformationProvider(null));
    }
}
