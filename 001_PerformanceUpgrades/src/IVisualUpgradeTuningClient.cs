/// <summary>
/// An object registered with VisualUpgradeTuningManager.AddReportingClient.
/// </summary>
public interface IVisualUpgradeTuningClient
{
}
