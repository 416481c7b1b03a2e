/*
 * Checks the crew help flow from request to answer. A second player joins a new crew and posts a
 * help request over HTTP, and the local invites manager picks it up. The help-requests screen is
 * then opened and its one visible row's help button clicked, until the empty-list label shows.
 * Both the local pending list and the asker's own sent requests must then be empty.
 */
using System.Linq;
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
                OtherPlayer mate = OtherPlayer.MateInNewCrew(session);
                mate.Call("POST", "/alliances/requestMembers", new JsonObject { ["category"] = "help", ["data"] = new JsonObject { ["tid"] = "task1", ["ut"] = "repair" } });
                InvitesManager invites = session.Hub.InvitesManager;
                // The screen opened next needs the request already in the local invites list, or
                // it would have no row to show.
                Session.RunUntil(() => invites.requests.Count == 1);

                // The crew's help screen lists the request with a help button.
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                WindowManager.WindowInfo screen = windows.Open(FastWindowLayer.Screen, "AllianceHelpRequests");
                // One frame step lets the opened window build its rows; Single then demands
                // exactly one active row, so inactive rows are skipped.
                FrameLoop.Step(0.02f);
                AllianceHelpRequestItem row = screen.window.GetComponentsInChildren<AllianceHelpRequestItem>().Single(r => r.gameObject.activeInHierarchy);
                GameObject noRequests = EB.Util.GetObjectExactMatch(screen.window.gameObject, "NoRequestLabel");
                Assert.False(noRequests.activeSelf);

                GameObject help = EB.Util.FindComponent<BoxCollider>(EB.Util.GetObjectExactMatch(row.gameObject, "HelpButton")).gameObject;
                // Calls the click handler directly with the button as sender, as a tap would;
                // frames then run until the no-requests label turns active.
                UIEventListener.Get(help).onClick(help);
                Session.RunUntil(() => noRequests.activeSelf);

                Assert.Empty(invites.requests);
                // Every crew mate it went to has answered, so it is done for the one who asked too.
                Assert.Empty(mate.Call("GET", "/invites/refresh", new JsonObject())["sentRequests"].AsArray());
            }
        }
    }
}
