using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// Logs the player in as a guest on the device's id (POST /user/login). The reply is the
    /// LoginData the subsystems read on Connect; it also names the user, the session token and
    /// the server's settings (serverTag, assignUnique).
    /// </summary>
    public class LoginManager : SubSystem
    {
        public Hashtable LoginData { get; private set; }
        public User LocalUser { get; private set; }
        public AuthData AuthData { get; private set; }
        public bool AssignUnique { get; private set; }
        public string ServerTag { get; private set; }

        public Id LocalUserId { get { return LocalUser != null ? LocalUser.Id : null; } }

        public void Login(EB.Action<string> callback)
        {
            State = SubSystemState.Connecting;
            Request request = Hub.ApiEndPoint.Post("/user/login");
            request.AddData("deviceId", Device.UniqueIdentifier);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    State = SubSystemState.Disconnected;
                    callback(response.error.ToString());
                    return;
                }
                LoginData = response.hashtable;
                LocalUser = new User(Dot.Object("user", LoginData, new Hashtable()));
                AssignUnique = Dot.Bool("assignUnique", LoginData, false);
                ServerTag = Dot.String("serverTag", LoginData, string.Empty);
                Hub.ApiEndPoint.SessionToken = Dot.String("stoken", LoginData, null);
                State = SubSystemState.Connected;
                callback(null);
            });
        }

        /// <summary>The sign-in service of the current account, if it is the named one.</summary>
        public Authenticator GetAuthenticator(string name)
        {
            return AuthData != null && AuthData.Authenticator != null && AuthData.Authenticator.Name == name ? AuthData.Authenticator : null;
        }

        /// <summary>Renames the player; with unique the server adds a postfix when the name is taken. The callback gets null or the error.</summary>
        public void SetName(string name, bool unique, EB.Action<string> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/user/setName");
            request.AddData("name", name);
            request.AddData("unique", unique);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    LocalUser = new User(Dot.Object("user", response.hashtable, new Hashtable()));
                    Hub.UserProfileManager.Drop(LocalUser.Id);
                }
                if (callback != null)
                {
                    callback(response.sucessful ? null : response.error.ToString());
                }
            });
        }

        public string GetShortName(string name)
        {
            return User.ShortNameOf(name);
        }

        /// <summary>The callback gets (error, url) of the player's support page.</summary>
        public void GetSupportUrl(EB.Action<string, string> callback)
        {
            Hub.ApiEndPoint.Service(Hub.ApiEndPoint.Get("/user/supportUrl"), response =>
            {
                callback(response.sucessful ? null : response.error.ToString(), Dot.String("url", response.hashtable, null));
            });
        }

        public override void Connect()
        {
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
            if (isLogout)
            {
                LoginData = null;
                LocalUser = null;
                Hub.ApiEndPoint.SessionToken = null;
            }
        }

        public override void Async(string message, object payload)
        {
        }
    }
}
