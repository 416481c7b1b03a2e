/*
 * Drives a second player against the test server over plain HTTP. The constructor logs in with a
 * device id, keeps the reply's session token and user id, then sets a display name. Each later
 * Call sends JSON with that token in the session header and fails the test if the reply carries an
 * error. MateInNewCrew has the session's own hub create a crew through its manager, then has a new
 * player join it by the crew's id.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace SocialTests
{
    /// <summary>A second player on the server stand-in, talking to it over HTTP as another device would.</summary>
    public sealed class OtherPlayer
    {
        /// <summary>
        /// One client shared by all instances; the synchronous Send below blocks each call until
        /// the reply is read.
        /// </summary>
        static readonly HttpClient _http = new HttpClient();

        readonly string _url;
        readonly string _token;

        public readonly long Id;

        public OtherPlayer(SparxServer.Server server, string deviceId, string name)
        {
            _url = server.Url.TrimEnd('/');
            // _token is still null during this login, so Call sends it without a session header;
            // setName afterwards goes with the token.
            JsonNode login = Call("POST", "/user/login", new JsonObject { ["deviceId"] = deviceId });
            _token = (string)login["stoken"];
            Id = (long)login["user"]["id"];
            Call("POST", "/user/setName", new JsonObject { ["name"] = name, ["unique"] = false });
        }

        /// <summary>The local player (of the session) makes a crew and a second player, Mate, joins it.</summary>
        public static OtherPlayer MateInNewCrew(SystemsTests.Session session)
        {
            // A sentinel so the wait below can tell an unanswered call from a null error, which
            // the assert then takes as success.
            string error = "none yet";
            EB.Sparx.AllianceCreateData crew = new EB.Sparx.AllianceCreateData { name = "Pit Crew", tag = "PIT", msg = string.Empty, pubType = "o" };
            session.Hub.AlliancesManager.CreateAlliance(crew, (err, db) => error = err);
            SystemsTests.Session.RunUntil(() => error != "none yet");
            Assert.Null(error);
            OtherPlayer mate = new OtherPlayer(session.Server, "mate-device", "Mate");
            mate.Call("POST", "/alliances/join", new JsonObject { ["aid"] = session.Hub.AlliancesManager.DB.currentAlliance.aid.Value });
            return mate;
        }

        /// <summary>The reply's result; the call must succeed.</summary>
        public JsonNode Call(string method, string path, JsonObject data)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), _url + path);
            request.Content = new StringContent(data.ToJsonString(), Encoding.UTF8, "application/json");
            if (_token != null)
            {
                request.Headers.Add(EB.Sparx.EndPoint.SessionHeader, _token);
            }
            // The whole body is parsed; a failure is reported under err and the payload under
            // result.
            JsonNode reply = JsonNode.Parse(_http.Send(request).Content.ReadAsStringAsync().Result);
            Assert.Null(reply["err"]);
            return reply["result"];
        }
    }
}
