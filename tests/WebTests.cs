using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Moon.Network.Web;
using Moon.Telemetry.Web;
using Xunit;

public class WebTests
{
    static string Body(IDataReader reader) { return Encoding.UTF8.GetString(reader.Data); }

    [Theory]
    [InlineData(WebImpl.WebClient)]
    [InlineData(WebImpl.BestHTTP)]
    public void ParamFieldsMakeTheBodyAndTheReplyFillsTheCallback(WebImpl impl)
    {
        var request = new AddReplay("web " + impl, 2.5f, null);
        var reader = (AttributesBasedDataReader)request.DataReader;
        reader.SetRequest(request);
        Assert.Equal("{\"player\":\"web " + impl + "\",\"duration\":2.5,\"replay\":null}", Body(reader));
        reader.IgnoreNullValues = true;
        Assert.Equal("{\"player\":\"web " + impl + "\",\"duration\":2.5}", Body(reader));

        Assert.Equal("ok", Game.Send(request, impl).Status);
        var replay = Game.Send(new GetReplay("web " + impl), impl);
        Assert.Equal(("web " + impl, 2.5f, (string)null), (replay.Player, replay.Duration, replay.Replay));
    }

    [Theory]
    [InlineData(WebImpl.WebClient)]
    [InlineData(WebImpl.BestHTTP)]
    public void ServerErrorAndNoServerReachOnError(WebImpl impl)
    {
        var request = new AddReplay(null, 1, null);
        ((AttributesBasedDataReader)request.DataReader).IgnoreNullValues = true;
        var failed = Game.Send(request, impl);
        Assert.Equal(500, failed.Response.StatusCode);
        Assert.NotNull(failed.Error);
        Assert.Null(failed.Status);

        var unanswered = Game.Send(new GetReplays(), impl, "http://127.0.0.1:" + Game.FreePort());
        Assert.Equal(0, unanswered.Response.StatusCode);
        Assert.NotNull(unanswered.Error);
    }

    [Fact]
    public void ReplaysAreAddedListedReadAndWiped()
    {
        Game.Send(new AddReplay("alice", 12.5f, "alice data"), WebImpl.WebClient);
        Game.Send(new AddReplay("bob", 3f, "bob data"), WebImpl.WebClient);
        var listed = Game.Send(new GetReplays(), WebImpl.WebClient).Replays;
        Assert.Contains(listed, entry => entry.Player == "alice" && entry.Duration == 12.5f);
        Assert.Contains(listed, entry => entry.Player == "bob");

        var alice = Game.Send(new GetReplay("alice"), WebImpl.WebClient);
        Assert.Equal(("alice", 12.5f, "alice data"), (alice.Player, alice.Duration, alice.Replay));

        Assert.Equal("ok", Game.Send(new WipeReplay("alice"), WebImpl.WebClient).Status);
        Assert.DoesNotContain(Game.Send(new GetReplays(), WebImpl.WebClient).Replays, entry => entry.Player == "alice");
        var states = Game.Send(new RetriveActionStates(), WebImpl.WebClient);
        Assert.Equal("ok", states.Status);
        Assert.True(states.Replays >= 1);
    }

    [Fact]
    public void UnknownReplayReachesOnError()
    {
        var missing = Game.Send(new GetReplay("nobody"), WebImpl.WebClient);
        Assert.Equal(404, missing.Response.StatusCode);
        Assert.NotNull(missing.Error);
        Assert.Null(missing.Player);
    }

    [Fact]
    public void KustoInitWritesTheSignInToken()
    {
        MoonTelemetryKustoWebConfig.AuthUrl = Game.Url + "/YOUR_TENANT_ID/oauth2/token?api-version=1.0";
        MoonTelemetryKustoWebConfig.Init();
        string token = File.ReadAllText(MoonTelemetryKustoWebConfig.Path);
        Assert.StartsWith("ey", token);
        Assert.Contains(MoonTelemetryKustoWebConfig.ApplicationClientId, Encoding.UTF8.GetString(Convert.FromBase64String(token.PadRight((token.Length + 3) / 4 * 4, '='))));
    }

    [Fact]
    public void KustoReaderMakesAQueryOrTheParamBody()
    {
        var query = JsonDocument.Parse(new KustoDataReader("Events | take 1").Data).RootElement;
        Assert.Equal((MoonTelemetryKustoWebConfig.InitialCatalog, "Events | take 1"), (query.GetProperty("db").GetString(), query.GetProperty("csl").GetString()));

        var reader = new KustoDataReader();
        reader.SetRequest(new AddReplay("carol", 1, "carol data"));
        Assert.Equal("{\"player\":\"carol\",\"duration\":1,\"replay\":\"carol data\"}", Body(reader));
    }
}
