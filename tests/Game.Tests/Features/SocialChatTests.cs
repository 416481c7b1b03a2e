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
    /// <summary>Chat and inbox as the player reaches them: the garage's top bar chat button opens the chat window.</summary>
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
            return (Chat.Chat_Popup)Window(FastWindowLayer.Popup, "Chat_Popup").window;
        }

        [Fact]
        public void ALineSentFromTheChatBarIsInTheWorldRoomAndShownInTheWindow()
        {
            Chat.Chat_Popup chat = OpenChat();
            UIInput input = EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(chat.gameObject, "ChatBar"));

            input.value = "Hello world";
            input.Submit();
            Chat.ChatPublic room = EB.Util.FindComponent<Chat.ChatPublic>(chat.gameObject);
            Session.RunUntil(() => room.GetComponentsInChildren<Chat.ChatItem>().Any(r => r.gameObject.activeInHierarchy));

            Chat.ChatItem row = room.GetComponentsInChildren<Chat.ChatItem>().Single(r => r.gameObject.activeInHierarchy);
            Assert.Equal("Hello world", row.transform.Find("text").GetComponent<UILabel>().text);
            Assert.Equal(string.Empty, input.value);
            // Another player logging in finds the line in the world room.
            JsonNode login = new OtherPlayer(_game.Server, "reader-device", "Reader").Call("POST", "/user/login", new JsonObject { ["deviceId"] = "reader-device" });
            JsonNode world = login["chat"]["rooms"].AsArray().Single(r => (string)r["name"] == "global");
            Assert.Equal("Hello world", (string)world["list"].AsArray().Single()["text"]);
        }

        [Fact]
        public void TheWelcomeMessageOpensFromTheInboxAndItsGiftIsClaimed()
        {
            Chat.Chat_Popup chat = OpenChat();
            EB.Sparx.MessengerMessage welcome = _game.Hub.MessageManager.Messages.Single();
            long hardCurrency = _game.Hub.ResourcesManager.GetAmount("hc");
            Chat.AnnouncementItem row = chat.GetComponentsInChildren<Chat.AnnouncementItem>().Single(r => r.gameObject.activeInHierarchy);
            Assert.Equal(EB.Localizer.GetString("ID_UI_MESSAGE_WELCOME_TITLE"), row.transform.Find("TitleLabel").GetComponent<UILabel>().text);

            Click(row.gameObject, "InputHandler");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "BasicMessagePopup")));
            Assert.True(welcome.Read);
            Click(Window(FastWindowLayer.OverPopup, "BasicMessagePopup").screenObject, "ClaimButton");
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "BasicMessagePopup") == null);

            Assert.True(welcome.Gift.Claimed);
            Assert.Equal(hardCurrency + 10, _game.Hub.ResourcesManager.GetAmount("hc"));
            Assert.True(row.transform.Find("RedeemedBanner").gameObject.activeSelf);
        }
    }
}
