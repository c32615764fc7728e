/*
 * Defines the telemetry requests for a replay service and the callback types their responses fill.
 * Each request derives from SwaggerRequest, typed by its callback class. Its constructor sets Path
 * and, where needed, Method. Fields tagged with Param attributes carry their key names. The
 * service is reached under "/api/status" and "/api/replay/".
 */
using System.Collections.Generic;
using UnityEngine;
using Moon.JsonBuilder;
using Moon.Network.Web;
using Moon.Telemetry.Web;

public class RetriveActionStates : SwaggerRequest<ActionStatesCallback>
{
    private const string PATH = "/api/status";

    public RetriveActionStates() { Path = PATH; }
}

public class WipeReplay : SwaggerRequest<StatusCallback>
{
    private const string PATH = "/api/replay/";

    public WipeReplay(string player)
    {
        // PATH ends in a slash, so a player "abc" gives "/api/replay/abc".
        Path = PATH + player;
        Method = Method.DELETE;
    }
}

public class GetReplays : SwaggerRequest<GetReplaysCallback>
{
    private const string PATH = "/api/replay/";

    /// <summary>
    /// Takes no player, so the path stays "/api/replay/" with the base class's default method.
    /// </summary>
    public GetReplays() { Path = PATH; }
}

public class GetReplay : SwaggerRequest<GetReplayCallback>
{
    private const string PATH = "/api/replay/";

    public GetReplay(string player) { Path = PATH + player; }
}

public class AddReplay : SwaggerRequest<StatusCallback>
{
    /// <summary>
    /// These private fields are set only by the constructor.
    /// </summary>
    [Param("player")]private string m_player;
    [Param("duration")]private float m_duration;
    [Param("replay")]private string m_replay;
    
    private const string PATH = "/api/replay/";

    public AddReplay(string player, float duration, string replay)
    {
        m_player = player;
        m_duration = duration;
        m_replay = replay;
        // Unlike WipeReplay and GetReplay, the player goes in a Param field rather than in the
        // path.
        Path = PATH;
        Method = Method.POST;
    }
}

public class StatusCallback : MoonTelemetryCallback
{
    [Param("status")] public string Status;
}

public class ActionStatesCallback : MoonTelemetryCallback
{
    [Param("status")] public string Status;
    [Param("replays")] public int Replays;
}

public class GetReplayCallback : MoonTelemetryCallback
{
    [Param("player")] public string Player;
    [Param("duration")] public float Duration;
    [Param("replay")] public string Replay;
}

public class GetReplaysCallback : MoonTelemetryCallback
{
    /// <summary>
    /// One list item, with player and duration but no replay string, unlike GetReplayCallback.
    /// </summary>
    public class Entry
    {
        [Param("player")] public string Player;
        [Param("duration")] public float Duration;
    }

    [Param("replays")] public List<Entry> Replays;
}

public interface ICompatibleDataEvent<T>
{
    T GetCompatibleEvent();
}

public interface IBuildInformationProvider
{
    string GetRevision();
}

// JSON serialization

public interface ITelemetrySerializable
{
    void Serialize(Slot slot);
}

namespace Moon.Telemetry.Web
{
    /// <summary>
    /// Two values naming alternative web implementations.
    /// </summary>
    public enum WebImpl
    {
        WebClient,
        BestHTTP
    }
}
