/*
 * The local player creates a crew, invites another player, and that player accepts through direct
 * API calls. The local crew then grows to two members, and a second invite to the same player
 * comes back as "alreadyInAlliance".
 */
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using Xunit;

namespace SocialTests
{
    [Collection("FrameLoop")]
    public class CrewInviteTests
    {
        [Fact]
        public void AnInvitedPlayerWhoAcceptsJoinsTheCrew()
        {
            using (Session session = new Session())
            {
                AlliancesManager alliances = session.Hub.AlliancesManager;
                // A sentinel that is not null, since the callback passes null on success and the
                // wait must tell that apart from no answer.
                string error = "none yet";
                alliances.CreateAlliance(new AllianceCreateData { name = "Pit Crew", tag = "PIT", msg = string.Empty, pubType = "p" }, (err, db) => error = err);
                Session.RunUntil(() => error != "none yet");
                OtherPlayer racer = new OtherPlayer(session.Server, "racer-device", "Marlow");

                error = "none yet";
                alliances.InviteMember(new Id(racer.Id), (err, locErr, db) => error = err);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);
                // The invite is also recorded locally as an alliance_join invite for that player.
                Assert.NotNull(session.Hub.InvitesManager.GetInvite(new Id(racer.Id), "alliance_join"));

                // The invited player reads their first pending invite, then accepts it by its id.
                JsonNode invite = racer.Call("GET", "/invites/refresh", new JsonObject())["invites"][0];
                racer.Call("POST", "/invites/accept", new JsonObject { ["id"] = (string)invite["id"] });
                // The local crew data reaches two members only after the acceptance has been seen.
                Session.RunUntil(() => alliances.DB.currentAlliance.members.Count == 2);

                // A second invite to a member is refused.
                error = "none yet";
                alliances.InviteMember(new Id(racer.Id), (err, locErr, db) => error = err);
                Session.RunUntil(() => error != "none yet");
                Assert.Equal("alreadyInAlliance", error);
            }
        }
    }
}
