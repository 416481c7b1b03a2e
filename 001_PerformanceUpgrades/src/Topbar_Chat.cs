/*
 * Shows the latest messages of one chat room in up to two top-bar labels. Awake registers with the
 * chat listener, subscribes to ban events, picks the default room, collects the labels and draws
 * them; OnDestroy undoes the registrations. Refresh fills the labels from the newest unmuted
 * items, with the oldest at the top, and blanks the rest. Connect, join and update callbacks for
 * the current room, and ban changes, all trigger Refresh. SetRoom accepts only global rooms, or
 * private rooms when the player has an alliance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;
using EB.Sparx;
using Chat;
using ChatItem = EB.Sparx.ChatItem;

public class Topbar_Chat : MonoBehaviour, EB.Sparx.ChatListener
{
    /// <summary>
    /// The room whose messages are shown. It is null when SetRoom rejected the room or an active
    /// ban cleared it, and then Refresh blanks every label.
    /// </summary>
    ChatRoom _chatRoom;
    /// <summary>
    /// Labels filled top to bottom. Holds zero to two entries, depending on which of the two label
    /// objects carry a UILabel.
    /// </summary>
    List<UILabel> _lines = new List<UILabel>();

    public string ChatRoomName { get { return _chatRoom != null ? _chatRoom.name : string.Empty; } }
    /// <summary>
    /// Raised by CheckForPrivateMessages for updates on a channel that is neither the alliance room
    /// nor the default room.
    /// </summary>
    public EB.Action OnNewPM;

    void Awake()
    {
        Chat.ChatListener.Instance.Register(this);

        Hub.Instance.ChatManager.OnBanned += BanHandler;
        Hub.Instance.ChatManager.OnUnbanned += BanHandler;

        // The room is chosen before the labels are collected; the Refresh at the end of Awake then
        // draws it.
        SetRoom(Hub.Instance.ChatManager.DefaultRoom);

        // Hookup any optional chat labels in the window
        GameObject chatLabelObj1 = EB.Util.GetObjectExactMatch(gameObject, "ChatText1");
        GameObject chatLabelObj2 = EB.Util.GetObjectExactMatch(gameObject, "ChatText2");
        GameObject chatLabelObj3 = EB.Util.GetObjectExactMatch(gameObject, "ChatTextComingSoon");

        NGUITools.SetActive(chatLabelObj1, DebugSettings.EnableChat);
        NGUITools.SetActive(chatLabelObj2, DebugSettings.EnableChat);
        // Exactly one state is visible: the two chat labels when chat is enabled, or the
        // coming-soon object when it is not.
        NGUITools.SetActive(chatLabelObj3, !DebugSettings.EnableChat);

        UILabel lbl = Util.FindComponent<UILabel>(chatLabelObj1);
        if (lbl != null)
        {
            lbl.text = string.Empty;
            _lines.Add(lbl);
        }

        lbl = Util.FindComponent<UILabel>(chatLabelObj2);
        if (lbl != null)
        {
            lbl.text = string.Empty;
            _lines.Add(lbl);
        }

        Refresh();
    }

    void OnDestroy()
    {
        Chat.ChatListener.Instance.Unregister(this);
        Hub.Instance.ChatManager.OnBanned -= BanHandler;
        Hub.Instance.ChatManager.OnUnbanned -= BanHandler;
    }

    void Refresh()
    {
        // This early return leaves the labels' existing text in place rather than clearing it.
        if (!DebugSettings.EnableChat || Tuning.Instance.DisableAllChat || Hub.Instance.ChatManager == null || !Hub.Instance.ChatManager.Enabled)
        {
            return;
        }

        EB.Debug.Log("Refresh ");
        List<ChatItem> lastItems = new List<ChatItem>();
        int linesLeft = 0;

        if (_chatRoom != null)
        {
            ChatList chatList = _chatRoom.list;
            if (chatList != null)
            {
                // Walks back from the newest item until it holds as many unmuted items as there
                // are labels. With 2 labels and list [A, B, C] where C is muted, it collects B
                // then A; the reverse then gives [A, B], so the older line lands in the first
                // label.
                for (int u = chatList.Count - 1; u >= 0 && lastItems.Count < _lines.Count; --u)
                {
                    ChatItem chatItem = chatList[u];

                    // exclude ignored users
                    if (Profile.Instance.IsMuted(chatItem.uid))
                        continue;

                    lastItems.Add(chatItem);

                    // With no labels found, Count is 0, so the loop keeps no items and nothing is
                    // written to a label.
                    if (lastItems.Count >= _lines.Count)
                        break;
                }
                lastItems.Reverse();

                for (; linesLeft < lastItems.Count; ++linesLeft)
                {
                    ChatItem item = lastItems[linesLeft];
                    string format = Localizer.GetString("ID_UI_CHAT_TOPBAR");
                    string txt = string.Empty;

                    try
                    {
                        // A format string whose placeholders don't fit throws FormatException; the
                        // empty catch keeps txt empty, so the label is blanked instead of Refresh
                        // aborting.
                        txt = string.Format(format, item.name, item.filtered);
                    }
                    catch { }

                    _lines[linesLeft].text = txt;

                    // Marks the label's panel for a single-frame update so the changed text is
                    // redrawn.
                    if (_lines[linesLeft].panel != null)
                        _lines[linesLeft].panel.singleFrameUpdate = true;
                }
            }
        }

        // Clear the rest
        for (; linesLeft < _lines.Count; ++linesLeft)
        {
            // linesLeft continues from the number of filled labels, so only labels past the shown
            // items are blanked; with no room or list, every label is blanked.
            _lines[linesLeft].text = string.Empty;

            if (_lines[linesLeft].panel != null)
                _lines[linesLeft].panel.singleFrameUpdate = true;
        }
    }

    /// <summary>
    /// Reapplies DebugSettings.EnableChat to the collected labels and the coming-soon object after
    /// that setting changes, then redraws.
    /// </summary>
    public void RefreshChatStatus()
    {
        foreach (UILabel t in _lines)
        {
            NGUITools.SetActive(t.gameObject, DebugSettings.EnableChat);
        }
        GameObject chatLabelObj3 = EB.Util.GetObjectExactMatch(gameObject, "ChatTextComingSoon");
        NGUITools.SetActive(chatLabelObj3, !DebugSettings.EnableChat);
        Refresh();
    }

    public void SetChannel(string channel)
    {
        // Unknown channel names leave the current room untouched. A known room of a rejected type
        // makes SetRoom clear the current room.
        ChatRoom room = Hub.Instance.ChatManager.GetRoom(channel);
        if (room != null)
        {
            SetRoom(room);
            Refresh();
        }
    }

    /// <summary>
    /// When the player has no alliance, privateChannel stays empty, so any channel other than the
    /// default room name raises OnNewPM.
    /// </summary>
    private void CheckForPrivateMessages(string channel)
    {
        if (OnNewPM != null)
        {
            string privateChannel = string.Empty;
            if (Hub.Instance.AlliancesManager.DB != null)
            {
                EB.Sparx.Alliance myAlliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
                if (myAlliance != null)
                {
                    privateChannel = Hub.Instance.ChatManager.GetRoomFriendlyName(myAlliance.aid.ToString());
                }
            }

            if (channel != privateChannel && channel != Hub.Instance.ChatManager.DefaultRoomName)
            {
                OnNewPM();
            }
        }
    }

    /// <summary>
    /// A null room leaves _chatRoom unchanged, while a room of a rejected type sets it to null.
    /// </summary>
    void SetRoom(ChatRoom room)
    {
        if (room != null)
        {
            bool hasAlliance = false;

            if (Hub.Instance.AlliancesManager.DB != null)
            {
                EB.Sparx.Alliance alliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
                if (alliance != null)
                {
                    hasAlliance = true;
                }
            }

            if (room.type == "global" || ((room.type == "private") && hasAlliance))
            {
                _chatRoom = room;
            }
            else
            {
                _chatRoom = null;
            }
        }
    }

    /// <summary>
    /// Only bans whose type matches the current room matter. An active ban drops the room so
    /// Refresh blanks the labels; otherwise the current room is redrawn.
    /// </summary>
    void BanHandler(ChatRoomBan ban)
    {
        if (_chatRoom != null && _chatRoom.type == ban.type)
        {
            if (ban.IsBanActive())
            {
                _chatRoom = null;
            }
            Refresh();
        }
    }

    #region Callbacks
    public void OnChatEnabled(bool enabled)
    {
    }

    public void OnConnected()
    {
        Refresh();
    }
    
    public void OnDisconnected(string error)
    {
    }
    /// <summary>
    /// Every update is checked for private messages, but only updates for the current room redraw;
    /// others are just logged.
    /// </summary>
    public void OnUpdated(string channel)
    {
        CheckForPrivateMessages(channel);
        if (_chatRoom != null)
        {
            if (channel == _chatRoom.name)
            {
                Refresh();
            }
            else
            {
                EB.Debug.LogWarning("channel " + channel + " not equal to " + _chatRoom.name);
            }
        }
    }

    public void OnJoin(string channel)
    {
        Refresh();
    }

    public void OnLeave(string channel)
    {
    }
    #endregion
}
