using UnityEngine;
using Moon.JsonBuilder;
using Moon.Network.Web;

public class RetriveActionStates : SwaggerRequest<ActionStatesCallback>
{
    /// <summary>
    /// Unlike the replay paths, this one has no trailing slash.
    /// </summary>
    private const string PATH = "/api/status";
}

public class WipeReplay : SwaggerRequest<StatusCallback>
{
    private const string PATH = "/api/replay/";
}

public class GetReplays : SwaggerRequest<GetReplaysCallback>
{
    /// <summary>
    /// WipeReplay, GetReplays, GetReplay and AddReplay all use this same path, so they differ here
    /// only in class and callback type.
    /// </summary>
    private const string PATH = "/api/replay/";
}

public class GetReplay : SwaggerRequest<GetReplayCallback>
{
    private const string PATH = "/api/replay/";
}

public class AddReplay : SwaggerRequest<StatusCallback>
{
    [Param("player")]private string m_player;
    [Param("duration")]private float m_duration;
    [Param("replay")]private string m_replay;
    
    private const string PATH = "/api/replay/";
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
    /// Members take implicit values 0 and 1, so reordering them swaps those numbers.
    /// </summary>
    public enum WebImpl
    {
        WebClient,
        BestHTTP
    }
}
