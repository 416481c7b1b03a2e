/*
 * Builds a crew member's list row and the crew create screen by hand, then drives them as the
 * player would. The row tests read each edit button's collider to see which actions the rank and
 * entitlements allow, and they check that clicks change the member's rank through the callback.
 * The create tests check the cost label, the crew made and the soft currency left, and, when the
 * player can't pay, the popup that leads to the currency store with no crew made.
 */
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SocialTests
{
    /// <summary>The game's crew screens: a members row's edit buttons and the create screen's cost check.</summary>
    [Collection("FrameLoop")]
    public class CrewTests
    {
        /// <summary>A row of the crew's member list in edit mode, showing the member with uid.</summary>
        static AllianceMemberListItemEdit MemberRow(AlliancesManager alliances, long uid, EB.Action<string, string, AlliancesDB> done)
        {
            // The children carry the names the edit row looks up: two alignment groups and three
            // buttons, each with a collider child and an input handler.
            GameObject row = new GameObject("Row");
            View.Child(row, "AlignLeft", typeof(AlignUIElements));
            View.Child(row, "AlignRight", typeof(AlignUIElements));
            foreach (string button in new[] { "Remove_Button", "Promote_Button", "Demote_Button" })
            {
                GameObject go = View.Child(row, button);
                View.Child(go, "Collider", typeof(BoxCollider));
                go.AddComponent<SharedComponentButtonInputHandler>();
            }
            AllianceMemberListItemEdit item = row.AddComponent<AllianceMemberListItemEdit>();
            // Steps one frame so the new component has started before SetData is called.
            FrameLoop.Step(0.02f);
            // The member is found by uid in the local crew data, so the row shows the rank the
            // client currently holds.
            AllianceMember member = alliances.DB.currentAlliance.members.Find(m => m.uid == new Id(uid));
            // The row is in edit mode for the local player, and promote, demote and kick all
            // report to the same callback.
            item.SetData(new AllianceMemberListItem.ItemData { IsPlayer = true, RankName = member.rank, AllianceMember = member, CanEdit = true, IsEditing = true, OnPromote = done, OnDemote = done, OnKick = done });
            return item;
        }

        static BoxCollider Button(AllianceMemberListItemEdit row, string name)
        {
            // A button counts as usable when the collider under it is enabled.
            return row.transform.Find(name).GetComponentInChildren<BoxCollider>();
        }

        [Fact]
        public void TheLeaderPromotesAMemberAndDemotesThemAgainFromTheirRow()
        {
            using (Session session = new Session())
            {
                OtherPlayer mate = OtherPlayer.MateInNewCrew(session);
                AlliancesManager alliances = session.Hub.AlliancesManager;
                // Waits until the local crew data lists the mate; until then MemberRow cannot find
                // them.
                Session.RunUntil(() => alliances.DB.currentAlliance.members.Count == 2);
                string error = "none yet";
                AllianceMemberListItemEdit row = MemberRow(alliances, mate.Id, (err, locErr, db) => error = err);
                // A plain member can be promoted but not demoted.
                Assert.True(Button(row, "Promote_Button").enabled);
                Assert.False(Button(row, "Demote_Button").enabled);

                UICamera.Click(Button(row, "Promote_Button").gameObject);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);
                Assert.Equal("officer", alliances.DB.currentAlliance.members.Find(m => m.uid == new Id(mate.Id)).rank);

                error = "none yet";
                // The row is rebuilt so its buttons reflect the new officer rank: now promote is
                // off and demote is on.
                row = MemberRow(alliances, mate.Id, (err, locErr, db) => error = err);
                Assert.False(Button(row, "Promote_Button").enabled);
                UICamera.Click(Button(row, "Demote_Button").gameObject);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);
                Assert.Equal("member", alliances.DB.currentAlliance.members.Find(m => m.uid == new Id(mate.Id)).rank);
            }
        }

        [Fact]
        public void AMemberWithoutTheKickEntitlementCannotKickAnother()
        {
            using (Session session = new Session())
            {
                // Here another player leads the crew, so the local player joins as an ordinary
                // member.
                OtherPlayer leader = new OtherPlayer(session.Server, "leader-device", "Marlow");
                JsonNode crew = leader.Call("POST", "/alliances/create", new JsonObject { ["name"] = "Marlow Motors", ["tag"] = "MM", ["msg"] = "", ["pubType"] = "o" });
                OtherPlayer mate = new OtherPlayer(session.Server, "mate-device", "Mate");
                mate.Call("POST", "/alliances/join", new JsonObject { ["aid"] = (long)crew["current"]["aid"] });
                AlliancesManager alliances = session.Hub.AlliancesManager;
                string error = "none yet";
                alliances.JoinAlliance(new Id((long)crew["current"]["aid"]), (err, db) => error = err);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);

                // No callback is needed because no button is clicked.
                AllianceMemberListItemEdit row = MemberRow(alliances, mate.Id, null);

                // Without the kick entitlement the remove button is off, and promote is off as
                // well.
                Assert.False(alliances.DB.currentAlliance.GetLocalMember().HasEntitlement("kick"));
                Assert.False(Button(row, "Remove_Button").enabled);
                Assert.False(Button(row, "Promote_Button").enabled);
            }
        }

        /// <summary>The create screen with name and tag entered, as the player submits the fields.</summary>
        static AllianceCreate CreateScreen(EB.Action created)
        {
            // Opens the create screen through a WindowManager with the callback as init data,
            // steps a frame, then fills each field and calls its submit handler as the input
            // would.
            WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
            WindowManager.WindowInitInfo init = new WindowManager.WindowInitInfo { data = new AllianceCreate.InitInfo { allianceCallback = created } };
            AllianceCreate create = (AllianceCreate)windows.Open(FastWindowLayer.Screen, "AllianceCreate", init).window;
            FrameLoop.Step(0.02f);
            EB.Util.FindComponent<UIInput>(create.gameObject, "NameField").value = "Pit Crew";
            create.OnCrewNameSubmitted();
            EB.Util.FindComponent<UIInput>(create.gameObject, "TagField").value = "PIT";
            create.OnCrewTagSubmitted();
            return create;
        }

        static void Next(AllianceCreate create)
        {
            BoxCollider next = EB.Util.GetObjectExactMatch(create.gameObject, "Next_Button").GetComponentInChildren<BoxCollider>();
            // Next must be enabled before it is clicked, so a screen that refused the fields fails
            // here.
            Assert.True(next.enabled);
            UICamera.Click(next.gameObject);
        }

        [Fact]
        public void CreatingACrewThePlayerCanPayForChargesItsCost()
        {
            using (Session session = new Session())
            {
                bool created = false;
                AllianceCreate create = CreateScreen(() => created = true);
                // The cost label shows the price of 2500.
                Assert.Equal("2500", EB.UIUtils.GetLabelContents(create.gameObject, "CostLabel"));

                Next(create);
                Session.RunUntil(() => created);

                Assert.Equal("PIT", session.Hub.AlliancesManager.DB.currentAlliance.tag);
                // After paying for the crew the player has 2500 soft currency left.
                Assert.Equal(2500, session.Hub.ResourcesManager.GetAmount("sc"));
            }
        }

        [Fact]
        public void WithoutTheFundsTheCreateScreenSendsThePlayerToTheStoreInstead()
        {
            using (Session session = new Session())
            {
                // Spend the soft currency and most of the hard: 2500 sc short is 25 hc, more than the 10 left.
                GameStoreManager store = session.Hub.GameStoreManager;
                int bought = 0;
                // Each purchase waits for its own callback before the next begins; the counter
                // rises on any answer, error or not.
                foreach (string token in new[] { "gacha_token_premium", "gacha_token_premium", "gacha_token_basic", "gacha_token_basic" })
                {
                    int before = bought;
                    store.BuyItem(new GameStoreBuyOrder(store.GetItem(token).Pricings[0]), (err, redeemers) => bought++);
                    Session.RunUntil(() => bought > before);
                }
                Assert.Equal(0, session.Hub.ResourcesManager.GetAmount("sc"));
                // Creating a crew here would fail the test through the callback.
                AllianceCreate create = CreateScreen(() => Assert.Fail("created"));

                Next(create);
                WindowManager.WindowInfo popup = null;
                // Without the funds, Next opens a generic popup on the over-popup layer instead of
                // creating the crew.
                Session.RunUntil(() => Session.IsOpen(popup = WindowManager.Instance.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup")));
                GameObject toStore = EB.Util.GetObjectExactMatch(popup.window.gameObject, "Button0");
                // The popup's first button leads to the currency store on the popup layer.
                UICamera.Click(toStore.GetComponentInChildren<BoxCollider>().gameObject);
                Session.RunUntil(() => WindowManager.Instance.IsInStack(FastWindowLayer.Popup, "CurrencyStore_Screen"));

                // No crew was made, and the 10 hard currency left is untouched.
                Assert.Null(session.Hub.AlliancesManager.DB.currentAlliance);
                Assert.Equal(10, session.Hub.ResourcesManager.GetAmount("hc"));
            }
        }
    }
}
