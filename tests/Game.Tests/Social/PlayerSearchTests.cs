/*
 * Checks player search and its result row. A second player creates a crew and sets a title over
 * HTTP, and the local profile search on a name prefix must return just that player. A hand-built
 * row hierarchy is then filled from the found profile. The child names (PlayerInfo, name, tag,
 * Title, TitleLable) are what the asserts look up, so renaming any of them changes what is found.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SocialTests
{
    [Collection("FrameLoop")]
    public class PlayerSearchTests
    {
        [Fact]
        public void AFoundPlayerIsListedWithTheirCrewTagAndTitle()
        {
            // The session is started with UserTitleManager among its manager types, for the title
            // shown in the row.
            using (Session session = new Session(typeof(UserTitleManager)))
            {
                OtherPlayer racer = new OtherPlayer(session.Server, "racer-device", "Marlow");
                racer.Call("POST", "/alliances/create", new JsonObject { ["name"] = "Marlow Motors", ["tag"] = "MM", ["msg"] = "", ["pubType"] = "o" });
                racer.Call("POST", "/titles/set", new JsonObject { ["id"] = "ID_TITLE_ROOKIE" });

                List<UserProfile> found = null;
                // marl is a lowercase prefix of Marlow, so a match here shows the search works on
                // a name prefix whatever its case; at most 10 profiles come back through the
                // callback.
                session.Hub.UserProfileManager.FindProfiles("marl", 10, (err, profiles) => found = profiles);
                Session.RunUntil(() => found != null);
                UserProfile profile = Assert.Single(found);
                Assert.Equal(racer.Id, profile.uid.Value);

                // A row of the chat's player search: the player info part shows name, tag and title.
                GameObject row = new GameObject("Row");
                GameObject info = new GameObject("PlayerInfo");
                info.transform.SetParent(row.transform);
                foreach (string label in new[] { "name", "tag" })
                {
                    GameObject child = new GameObject(label);
                    child.transform.SetParent(info.transform);
                    child.AddComponent<UILabel>();
                }
                GameObject title = new GameObject("Title");
                title.transform.SetParent(info.transform);
                new GameObject("TitleLable").AddComponent<UILabel>().transform.SetParent(title.transform);
                // Components go on only after their child objects are in place, so any lookup of
                // children they make when added already finds the labels.
                info.AddComponent<ChatPlayerInfo>();
                Chat.SearchItem item = row.AddComponent<Chat.SearchItem>();

                item.SetData(new Chat.SearchItem.ItemData { Profile = profile });

                Assert.Equal("Marlow", info.transform.Find("name").GetComponent<UILabel>().text);
                Assert.Equal("MM", info.transform.Find("tag").GetComponent<UILabel>().text);
                // The title label must show the localized text for the title id, not the raw id.
                Assert.Equal(EB.Localizer.GetString("ID_TITLE_ROOKIE"), title.transform.Find("TitleLable").GetComponent<UILabel>().text);
            }
        }
    }
}
