using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// A subsystem whose data is a named data set on the server rather than part of the login
    /// reply: Connect fetches it (GET /datasets/fetch {name, api}) and hands it to OnData; the
    /// subsystem is connected once OnData calls back.
    /// </summary>
    public abstract class AutoRefreshingManager : SubSystem
    {
        readonly string _name;
        readonly int _apiVersion;

        protected AutoRefreshingManager(string name, int apiVersion)
        {
            _name = name;
            _apiVersion = apiVersion;
        }

        public override void Connect()
        {
            State = SubSystemState.Connecting;
            Request request = Hub.ApiEndPoint.Get("/datasets/fetch");
            request.AddData("name", _name);
            request.AddData("api", _apiVersion);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    Hub.FatalError(_name + ": " + response.error);
                    return;
                }
                OnData(response.hashtable, ok =>
                {
                    if (ok)
                    {
                        State = SubSystemState.Connected;
                    }
                });
            });
        }

        public abstract void OnData(Hashtable data, EB.Action<bool> callback);
    }
}
