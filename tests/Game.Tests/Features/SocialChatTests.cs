/*
 * Exercises the chat window from the top bar through its public room, its contacts search, a
 * player's actions tooltip and the inbox. Each test starts its own game session and waits on the
 * frame loop before asserting anything the UI changes. Rows are found by their components and read
 * through label paths under each row. Two tests also check the server side: one through a second
 * player's login response, and one through the message and resource managers the session's hub
 * exposes.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using SocialTests;
using SystemsTests;
using UnityEngine;
using Xunit;
using static FeatureTests.SocialTopBar;

namespace FeatureTests
{
    /// <summary>Chat and inbox as the player reaches them: the top bar's chat button opens the chat window.</summary>
    [Collection("FrameLoop")]
    public class SocialChatTests : IDisposable
    {
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>From the main menu to the garage, then the top bar's chat button.</summary>
        static Chat.Chat_Popup OpenChat()
        {
            Tap("Chat");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "Chat_Popup")));
            // The popup's window component is cast to Chat_Popup so that tests can search its
            // object tree.
            return (Chat.Chat_Popup)Window(FastWindowLayer.Popup, "Chat_Popup").window;
        }

        /// <summary>The lines the window shows in its public room.</summary>
        static Chat.ChatItem[] Lines(Chat.Chat_Popup chat)
        {
            // Rows that are not active in the hierarchy are left out, so only lines the room is
            // actually showing are counted.
            return EB.Util.FindComponent<Chat.ChatPublic>(chat.gameObject).GetComponentsInChildren<Chat.ChatItem>().Where(r => r.gameObject.activeInHierarchy).ToArray();
        }

        static string Label(Component row, string path)
        {
            // The path is relative to the row. A path that does not exist makes Find return null
            // and the GetComponent call throw.
            return row.transform.Find(path).GetComponent<UILabel>().text;
        }

        [Fact]
        public void ALineSentFromTheChatBarIsInTheWorldRoomAndShownInTheWindow()
        {
            Chat.Chat_Popup chat = OpenChat();
            UIInput input = EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(chat.gameObject, "ChatBar"));

            input.value = "Hello world";
            input.Submit();
            // Waits until the sent text appears as a row in the window, rather than asserting
            // right after Submit.
            Session.RunUntil(() => Lines(chat).Any(r => Label(r, "text") == "Hello world"));

            // A successful send leaves the chat bar empty.
            Assert.Equal(string.Empty, input.value);
            // Another player logging in finds the line in the world room.
            JsonNode login = new OtherPlayer(_game.Server, "reader-device", "Reader").Call("POST", "/user/login", new JsonObject { ["deviceId"] = "reader-device" });
            // Single requires exactly one room named "global" in the login response. That room's
            // latest entry must be the line just sent.
            JsonNode world = login["chat"]["rooms"].AsArray().Single(r => (string)r["name"] == "global");
            Assert.Equal("Hello world", (string)world["list"].AsArray().Last()["text"]);
        }

        [Fact]
        public void AnotherPlayersLineOpensTheirActionsAndThenTheirProfile()
        {
            // First throws unless the room already shows a line from "Rin" when the window opens.
            Chat.ChatItem line = Lines(OpenChat()).First(r => Label(r, "PlayerInfo/name") == "Rin");

            Click(line.gameObject, "PlayerInfo");
            // Tapping the player's info opens the actions panel on the Tooltip layer. Its
            // view-profile button then opens the profile.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip")));
            Click(Window(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip").screenObject, "ViewProfileBtn");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "UserProfile_Popup")));

            Assert.Equal("Rin", EB.UIUtils.GetLabelContents(Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject, "PlayerName"));
            // Closed again: an open profile's settings listener (a static event) would outlive this game.
            Click(Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject, "CloseButton");
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "UserProfile_Popup") == null);
        }

        [Fact]
        public void TheContactsTabShowsTheFriendsAndItsSearchFindsAPlayerByName()
        {
            GameObject chat = OpenChat().gameObject;
            GameObject contacts = EB.Util.GetObjectExactMatch(chat, "Contacts");

            Click(chat, "ContactsTab");
            Assert.True(EB.Util.GetObjectExactMatch(contacts, "Friends").activeInHierarchy);
            // Switching to contacts hides the public room.
            Assert.False(EB.Util.GetObjectExactMatch(chat, "ChatPublic").activeInHierarchy);
            Click(EB.Util.GetObjectExactMatch(contacts, "SubTabs"), "Search");
            GameObject search = EB.Util.GetObjectExactMatch(contacts, "SearchPanel");
            UIInput field = EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(search, "SearchField"));
            // A lowercase query must still find "Rin", as the wait below requires.
            field.value = "rin";
            field.Submit();
            Session.RunUntil(() => search.GetComponentsInChildren<Chat.SearchItem>().Any(r => Label(r, "PlayerInfo/name") == "Rin"));

            // Single also demands that exactly one search result is active once "Rin" is found.
            Chat.SearchItem found = search.GetComponentsInChildren<Chat.SearchItem>().Single(r => r.gameObject.activeInHierarchy);
            Assert.Equal("Rin", Label(found, "PlayerInfo/name"));
        }

        [Fact]
        public void TheTopBarsChatButtonOnTheCrewScreenClosesItAndOpensChat()
        {
            ToCrewScreen(_game);

            Click(Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject, "Chat");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "Chat_Popup")));

            // Opening chat from the crew screen also removes the crew screen.
            Assert.Null(Window(FastWindowLayer.Screen, "Alliance_Screen"));
        }

        [Fact]
        public void TheWelcomeMessageOpensFromTheInboxAndItsGiftIsClaimed()
        {
            Chat.Chat_Popup chat = OpenChat();
            // Single requires the inbox to hold exactly one message at the start, the welcome
            // message.
            EB.Sparx.MessengerMessage welcome = _game.Hub.MessageManager.Messages.Single();
            // The hard-currency amount is read before claiming, so the gift's effect can be
            // checked as a difference.
            long hardCurrency = _game.Hub.ResourcesManager.GetAmount("hc");
            Chat.AnnouncementItem row = chat.GetComponentsInChildren<Chat.AnnouncementItem>().Single(r => r.gameObject.activeInHierarchy);
            Assert.Equal(EB.Localizer.GetString("ID_UI_MESSAGE_WELCOME_TITLE"), row.transform.Find("TitleLabel").GetComponent<UILabel>().text);

            Click(row.gameObject, "InputHandler");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "BasicMessagePopup")));
            // Opening the message marks it read before anything is claimed.
            Assert.True(welcome.Read);
            Click(Window(FastWindowLayer.OverPopup, "BasicMessagePopup").screenObject, "ClaimButton");
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "BasicMessagePopup") == null);

            Assert.True(welcome.Gift.Claimed);
            // Worked example: a starting balance of 50 must read 60 after the claim, because the
            // gift adds 10.
            Assert.Equal(hardCurrency + 10, _game.Hub.ResourcesManager.GetAmount("hc"));
            Assert.True(row.transform.Find("RedeemedBanner").gameObject.activeSelf);
        }
    }
}
