/*
 * Loads each tutorial's state from the login data on Connect and updates it from the server's
 * replies. StartTutorial, StartBranch and CompleteTutorial each post one request through Send,
 * which builds a TutorialUserData from a successful reply. Only starts and completions store that
 * reply in UserData.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The player's tutorial progress on the server. UserData holds each tutorial's state by id,
    /// from the login data ("tutorials": {id: {state}}) and kept current by each start and
    /// completion. A branch is a part of a started tutorial (POST /tutorial/branch); the server
    /// keeps it under its tutorial. Callbacks get (error, the tutorial's or branch's data).
    /// </summary>
    public class TutorialManager : SubSystem
    {
        /// <summary>
        /// Set in Initialize, so it stays null until the Hub has initialized this subsystem.
        /// </summary>
        public static TutorialManager Instance { get; private set; }

        public Dictionary<string, TutorialUserData> UserData { get; private set; }

        /// <summary>
        /// Gives readers an empty table instead of null before the first Connect.
        /// </summary>
        public TutorialManager()
        {
            UserData = new Dictionary<string, TutorialUserData>();
        }

        public override void Initialize(Config config)
        {
            Instance = this;
        }

        public override void Connect()
        {
            // A fresh table on each login, so the previous player's tutorials do not carry over.
            UserData = new Dictionary<string, TutorialUserData>();
            foreach (DictionaryEntry entry in Dot.Object("tutorials", Hub.LoginManager.LoginData, new Hashtable()))
            {
                // Copies the entry so adding "id" leaves the login data as it was; a value that is
                // not a table gives state 0. For example, "intro": {"state": 2} becomes
                // UserData["intro"] with Id "intro" and State 2.
                Hashtable data = new Hashtable(entry.Value as Hashtable ?? new Hashtable());
                data["id"] = entry.Key;
                UserData[(string)entry.Key] = new TutorialUserData(data);
            }
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public void StartTutorial(string id, EB.Action<string, TutorialUserData> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/tutorial/start");
            request.AddData("id", id);
            Send(request, true, callback);
        }

        public void StartBranch(string id, string branch, EB.Action<string, TutorialUserData> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/tutorial/branch");
            request.AddData("id", id);
            request.AddData("branch", branch);
            // keep is false, so a branch's reply never replaces the tutorial's entry in UserData.
            Send(request, false, callback);
        }

        public void CompleteTutorial(string id, EB.Action<string, TutorialUserData> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/tutorial/complete");
            request.AddData("id", id);
            Send(request, true, callback);
        }

        void Send(Request request, bool keep, EB.Action<string, TutorialUserData> callback)
        {
            Hub.ApiEndPoint.Service(request, response =>
            {
                // Stays null on failure, so the callback then gets the error text and null.
                TutorialUserData data = null;
                if (response.sucessful)
                {
                    data = new TutorialUserData(response.hashtable);
                    if (keep)
                    {
                        // A reply without "id" is stored under the empty string.
                        UserData[data.Id] = data;
                    }
                }
                if (callback != null)
                {
                    callback(response.sucessful ? null : response.error.ToString(), data);
                }
            });
        }
    }
}
