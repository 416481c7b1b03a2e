using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// Fetches the device's performance profile from the server (GET /performance/profile), by the
    /// device, CPU and GPU names; forceHighMem asks for the high-memory variant. Not the game's own
    /// PerformanceManager, which applies such settings.
    /// </summary>
    public class PerformanceManager : SubSystem
    {
        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>The callback (may be null) gets (error, profile).</summary>
        public void Fetch(EB.Action<string, Hashtable> callback, string device, string cpu, string gpu, bool forceHighMem)
        {
            Request request = Hub.ApiEndPoint.Get("/performance/profile");
            request.AddData("device", device);
            request.AddData("cpu", cpu);
            request.AddData("gpu", gpu);
            request.AddData("forceHighMem", forceHighMem);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (callback != null)
                {
                    callback(response.sucessful ? null : response.error.ToString(), response.hashtable);
                }
            });
        }
    }
}
