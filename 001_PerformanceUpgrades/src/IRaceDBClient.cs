/// <summary>
/// An object registered with RaceDBManager.AddReportingClient.
/// </summary>
public interface IRaceDBClient
{
}
