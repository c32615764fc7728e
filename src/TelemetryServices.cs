using Moon.JsonBuilder;

/// <summary>
/// Marks an event that AnalyticsBridge.SendEvent routes.
/// </summary>
public interface IDataEvent
{
}

/// <summary>
/// A "[Log Report]" log line, or an assert the game reports; it travels as telemetry.
/// </summary>
public class ReportedAssert : MoonTelemetryEvent, IDataEvent
{
	public string Test;
	public string Detail;

	public override string Name => "ReportedAssert";

	public override void SynchronousInitialize()
	{
	}

	public override void AsynchronousInitialize()
	{
	}

	protected override void SerializeToObject(Object obj)
	{
		obj.Add("Test", Test);
		obj.Add("Detail", Detail);
	}
}

public class TelemetryServices
{
	public static TelemetryServices Instance { get; } = new TelemetryServices();

	public void TrackEvent(ITelemetrySerializable evt)
	{
		MoonTelemetry.Send((MoonTelemetryEvent)evt);
	}
}
