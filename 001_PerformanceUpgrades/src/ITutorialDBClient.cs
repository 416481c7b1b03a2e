/// <summary>
/// An object registered with FastSparxTutorialManager.AddReportingClient.
/// </summary>
public interface ITutorialDBClient
{
}
