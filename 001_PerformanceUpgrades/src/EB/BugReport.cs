namespace EB
{
    /// <summary>Bug reports from the debug menu: the reason and the recent log go to the server (POST /bugreport/log).</summary>
    public static class BugReport
    {
        public static void SendLogToSparx(string reason)
        {
            Sparx.EndPoint endPoint = Sparx.Hub.Instance.ApiEndPoint;
            Sparx.Request request = endPoint.Post("/bugreport/log");
            request.AddData("reason", reason ?? string.Empty);
            request.AddData("log", Debug.RecentLog());
            endPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    Debug.LogWarning("Bug report not sent: " + response.error);
                }
            });
        }
    }
}
