/*
 * Builds the chat window's public panel by hand on the local player's crew room, sends lines
 * through it, and checks the room's message list, the row the panel draws and the message's crew
 * tag. The server's request log is captured so the test can count send requests and show that the
 * empty line produced none.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SocialTests
{
    [Collection("FrameLoop")]
    public class ChatTests
    {
        /// <summary>The chat window's public panel, set to the room as the window shows one.</summary>
        static Chat.ChatPublic Panel(ChatRoom room)
        {
            // The panel's children carry the names and components the chat code looks up: a scroll
            // view holding a row template with a text label and an input collider.
            GameObject panel = new GameObject("ChatPublic");
            GameObject list = View.Child(panel, "ChatScrollView", typeof(UIPanel), typeof(UIScrollView));
            GameObject template = View.Child(list, "Template");
            View.Child(template, "text", typeof(UILabel));
            View.Child(template, "InputHandler", typeof(BoxCollider));
            template.AddComponent<Chat.ChatItem>();
            list.AddComponent<DynamicScrollView>();
            Chat.ChatPublic chat = panel.AddComponent<Chat.ChatPublic>();
            // The panel is set up, switched to the crew state and bound to the room before its
            // first refresh.
            chat.Setup(null);
            chat.ChatState = Chat.Chat_Popup.ChatState.CREW;
            chat.SetupChatRoom(room.name, room.type);
            chat.Refresh(false);
            return chat;
        }

        [Fact]
        public void ALineSentToTheCrewRoomIsListedWithTheCrewTagAndAnEmptyOneIsNotSent()
        {
            using (Session session = new Session())
            {
                StringWriter log = new StringWriter();
                // The log is wrapped in a synchronized writer so the server's writes and the
                // test's later read do not overlap.
                session.Server.Log = TextWriter.Synchronized(log);
                string error = "none yet";
                session.Hub.AlliancesManager.CreateAlliance(new AllianceCreateData { name = "Pit Crew", tag = "PIT", msg = string.Empty, pubType = "o" }, (err, db) => error = err);
                ChatManager chat = session.Hub.ChatManager;
                // Waits both for the create callback and for the crew's chat room, which is named
                // by the crew's id.
                Session.RunUntil(() => error != "none yet" && chat.GetRoomByFriendlyName(session.Hub.AlliancesManager.DB.currentAlliance.aid.Value.ToString()) != null);
                ChatRoom room = chat.GetRoomByFriendlyName(session.Hub.AlliancesManager.DB.currentAlliance.aid.Value.ToString());
                new GameObject("Windows").AddComponent<WindowManager>();
                Chat.ChatPublic panel = Panel(room);

                panel.SendChat("Hello crew");
                Session.RunUntil(() => room.list.Count == 1);

                // The sent message carries the crew's tag under the "atag" attribute.
                Assert.Equal("PIT", EB.Dot.String("atag", room.list.Cast<EB.Sparx.ChatItem>().Single().attributes, null));
                Chat.ChatItem row = panel.GetComponentsInChildren<Chat.ChatItem>().Single(r => r.gameObject.activeInHierarchy);
                Assert.Equal("Hello crew", row.transform.Find("text").GetComponent<UILabel>().text);

                panel.SendChat(string.Empty);
                panel.SendChat("Again");
                Session.RunUntil(() => room.list.Count == 2);
                // Two sends reached the server for three SendChat calls, so the empty line was
                // never posted.
                Assert.Equal(2, Regex.Matches(log.ToString(), "POST /chat/send").Count);
            }
        }
    }
}
