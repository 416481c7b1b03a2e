using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SocialTests
{
    [Collection("FrameLoop")]
    public class HelpRequestTests
    {
        [Fact]
        public void HelpingACrewMateTakesTheirRequestOffThePendingList()
        {
            using (Session session = new Session())
            {
                AlliancesManager crews = session.Hub.AlliancesManager;
                string error = "none yet";
                crews.CreateAlliance(new AllianceCreateData { name = "Pit Crew", tag = "PIT", msg = string.Empty, pubType = "o" }, (err, db) => error = err);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);

                OtherPlayer mate = new OtherPlayer(session.Server, "mate-device", "Mate");
                mate.Call("POST", "/alliances/join", new JsonObject { ["aid"] = crews.DB.currentAlliance.aid.Value });
                mate.Call("POST", "/alliances/requestMembers", new JsonObject { ["category"] = "help", ["data"] = new JsonObject { ["tid"] = "task1", ["ut"] = "repair" } });
                InvitesManager invites = session.Hub.InvitesManager;
                Session.RunUntil(() => invites.requests.Count == 1);

                // The row of the crew's help screen, with the parts it finds by name.
                GameObject row = new GameObject("Row");
                new GameObject("HelpButton").transform.SetParent(row.transform);
                GameObject collider = new GameObject("Collider");
                collider.transform.SetParent(row.transform.Find("HelpButton"));
                collider.AddComponent<BoxCollider>();
                row.AddComponent<BusyBlockerManager>();
                AllianceHelpRequestItem item = row.AddComponent<AllianceHelpRequestItem>();
                item.SetData(new AllianceHelpRequestItem.ItemData { Invite = invites.requests[0] });
                bool answered = false;
                item.OnClickCallback = () => answered = true;

                UIEventListener.Get(collider).onClick(collider);
                Session.RunUntil(() => answered);

                Assert.Empty(invites.requests);
                // Every crew mate it went to has answered, so it is done for the one who asked too.
                Assert.Empty(mate.Call("GET", "/invites/refresh", new JsonObject())["sentRequests"].AsArray());
            }
        }
    }
}
