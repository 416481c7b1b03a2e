/// <summary>
/// An object registered with CarTuningManager.AddReportingClient.
/// </summary>
public interface ICarTuningClient
{
}
