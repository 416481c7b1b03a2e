/*
 * Fills a player profile side panel from a UserProfile. Awake caches named child containers and
 * the transition component. SetData then accepts only a valid profile, stores its id, local flag,
 * profile and parent window, and fills the stats, crew card, bottom buttons, and name, title and
 * rank. The local flag steers most later branches: the local player gets options, garage and
 * crew-join controls, while other players get crew and friend invite controls. Click handlers are
 * wrapped with EB.SafeAction.Wrap bound to this component, and they open or close windows through
 * WindowManager, often behind a FullScreenBlocker fade.
 */
using EB.Sparx;
using System;
using UnityEngine;

public class UserProfileSidePanel : MonoBehaviour
{
    private UnityEngine.GameObject _statsContainer;
    private UnityEngine.GameObject _crewContainer;
    private UnityEngine.GameObject _rankContainer;
    private UnityEngine.GameObject _bottomContainer;
    private UITransition _transition;
    private UnityEngine.GameObject _titleContainer;
    private UserTitleButton _titleButton;
    private UserProfile _profile;
    private EB.Sparx.Id _id;
    private bool _inviting;
    /// <summary>
    /// True when the shown profile reports itself as local. The crew, bottom-container and title
    /// setup read it to choose between local-player and other-player UI.
    /// </summary>
    private bool _local;
    /// <summary>
    /// Window hosting this panel. The crew join handler closes it if it is not null, and the garage
    /// handler closes it as its first step.
    /// </summary>
    private Window _parent;
    /// <summary>
    /// Fetched again from the TitleSelector object each time the title button is clicked.
    /// </summary>
    public TitleSelector selector;
    /// <summary>
    /// Becomes true when the selector's in-transition completes and false when its out-transition
    /// completes.
    /// </summary>
    public bool titleOpen;
    private static EB.Action<WindowManager.WindowInfo> ava;
    /// <summary>
    /// Transition names played on _transition to show and hide the title selector.
    /// </summary>
    private const string kTransitionIn = "TitleSelector-In";
    private const string kTransitionOut = "TitleSelector-Out";

    /// <summary>
    /// Resolves each section by exact child name, so the setup methods can search inside a section
    /// rather than the whole panel. SetData relies on these fields being resolved before it runs.
    /// </summary>
    private void Awake()
    {
        this._titleContainer = EB.Util.GetObjectExactMatch(base.gameObject, "PlayerTitleButtonContainer");
        this._statsContainer = EB.Util.GetObjectExactMatch(base.gameObject, "LeftPanelStatsContainer");
        this._crewContainer = EB.Util.GetObjectExactMatch(base.gameObject, "CrewContainer");
        this._rankContainer = EB.Util.GetObjectExactMatch(base.gameObject, "RankContainer");
        this._bottomContainer = EB.Util.GetObjectExactMatch(base.gameObject, "BottomContainer");
        this._transition = EB.Util.FindComponent<UITransition>(base.gameObject);
    }

    /// <summary>
    /// Fades a blocker in over 0.15 seconds. Only in the fade's callback does it open the options
    /// popup, passing a callback that hides the blocker over the same 0.15 seconds.
    /// </summary>
    private void OnOptions()
    {
        FullScreenBlocker.Show(0.15f, EB.SafeAction.Wrap(this, delegate {
            bool alwaysOnTop = false;
            WindowManager.Instance.Open(FastWindowLayer.Popup, "Options_Popup", null, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, obj => FullScreenBlocker.Hide(0.15f, null)), alwaysOnTop);
        }));
    }

    /// <summary>
    /// A null profile, or one whose IsValid check fails, only logs an error and leaves whatever was
    /// shown before. The fields are stored before the setup calls because every setup method reads
    /// them instead of taking parameters.
    /// </summary>
    public void SetData(UserProfile profile, EB.Sparx.Id id, Window parent)
    {
        if ((profile != null) && profile.IsValid())
        {
            this._id = id;
            this._local = profile.IsLocal();
            this._profile = profile;
            this._parent = parent;
            this.SetupStatsContainer();
            this.SetupAllianceCard();
            this.SetupBottomContainer();
            this.SetupPlayerInfo();
        }
        else
        {
            EB.Debug.LogError("Invalid profile!", new object[0]);
        }
    }

    /// <summary>
    /// There are three cases. A profile with an alliance fills the alliance card from it. Without
    /// one, when the crew UI can be opened, the card is swapped for a no-alliance card whose text
    /// and join button depend on _local. Otherwise the whole crew container is hidden.
    /// </summary>
    private void SetupAllianceCard()
    {
        Alliance alliance = this._profile.alliance;
        if (alliance != null)
        {
            AlliancesDB alliancesDB = Hub.Instance.AlliancesManager.DB;
            if (alliancesDB != null)
            {
                AllianceCardItem cardItem = EB.Util.FindComponent<AllianceCardItem>(this._crewContainer);
                if (cardItem != null)
                {
                    // Division is fixed at 0, and the member cap falls back to 0 when the alliance
                    // database has no config.
                    AllianceCardItem.ItemData item = new AllianceCardItem.ItemData {
                        alliance = alliance,
                        division = 0,
                        MaxMembers = (alliancesDB.config != null) ? alliancesDB.config.membership_max : 0
                    };
                    cardItem.SetData(item);
                }
            }
        }
        else if (FastUtils.CanOpenCrewUi())
        {
            // The same variable is reused: first to hide the alliance card, then to show the
            // no-alliance card.
            UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(this._crewContainer, "AllianceCardItem");
            if (objectExactMatch != null)
            {
                NGUITools.SetActive(objectExactMatch, false);
            }
            objectExactMatch = EB.Util.GetObjectExactMatch(this._crewContainer, "NoAllianceCard");
            if (objectExactMatch != null)
            {
                NGUITools.SetActive(objectExactMatch, true);
                // Local players get the JOIN title and NONE_LOCAL body keys; other players get the
                // INVITE title and NONE body keys.
                string text1 = !this._local ? "ID_UI_PROFILE_CREW_INVITE" : "ID_UI_PROFILE_CREW_JOIN";
                string text2 = !this._local ? "ID_UI_PROFILE_CREW_NONE" : "ID_UI_PROFILE_CREW_NONE_LOCAL";
                EB.UIUtils.SetLabelContents(this._crewContainer, "TitleLabel", text1, true);
                EB.UIUtils.SetLabelContents(this._crewContainer, "BodyLabel", text2, true);
                UnityEngine.GameObject joinLabel = EB.Util.GetObjectExactMatch(this._crewContainer, "JoinLabel");
                if (joinLabel != null)
                {
                    // The join label and join button are visible only for the local player, and
                    // only the local player's button gets a click handler.
                    NGUITools.SetActive(joinLabel, this._local);
                }
                UnityEngine.GameObject go = EB.Util.GetObjectExactMatch(this._crewContainer, "JoinCrewButton");
                if (go != null)
                {
                    NGUITools.SetActive(go, this._local);
                    if (this._local)
                    {
                        UnityEngine.GameObject gameObject;
                        // The handler goes on whichever object carries the BoxCollider found under
                        // the button, so a collider on a child object still receives the click.
                        BoxCollider collider = EB.Util.FindComponent<BoxCollider>(go);
                        if (collider != null)
                        {
                            gameObject = collider.gameObject;
                            // A click first sets the blocker to black and fades it in over 0.1
                            // seconds. Only in the fade callback is any existing Alliance_Screen
                            // closed, the screen opened again and the parent window closed, so the
                            // swap happens after the blocker is shown.
                            UIEventListener.Get(gameObject).onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, clicked => {
                                FullScreenBlocker.SetColor(Color.black);
                                FullScreenBlocker.Show(0.1f, EB.SafeAction.Wrap(this, delegate {
                                    if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Alliance_Screen"))
                                    {
                                        WindowManager.Instance.Close(FastWindowLayer.Screen, "Alliance_Screen", null);
                                    }
                                    WindowManager.Instance.Open(FastWindowLayer.Screen, "Alliance_Screen", null, null, false);
                                    if (this._parent != null)
                                    {
                                        this._parent.CloseWindow();
                                    }
                                }));
                            });
                        }
                    }
                }
            }
        }
        else
        {
            // Reached when the profile has no alliance and the crew UI cannot be opened.
            this._crewContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Shows exactly one of the local and other-player button groups, and shows the garage
    /// container only for the local player. It then wires only the visible group. GarageContainer
    /// is searched from the panel root, while the two button groups are searched inside the bottom
    /// container.
    /// </summary>
    private void SetupBottomContainer()
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(this._bottomContainer, "OtherPlayerContainer");
        UnityEngine.GameObject localContainer = EB.Util.GetObjectExactMatch(this._bottomContainer, "LocalPlayerContainer");
        if (objectExactMatch != null)
        {
            NGUITools.SetActive(objectExactMatch, !this._local);
        }
        if (localContainer != null)
        {
            NGUITools.SetActive(localContainer, this._local);
        }
        UnityEngine.GameObject garageContainer = EB.Util.GetObjectExactMatch(base.gameObject, "GarageContainer");
        if (garageContainer != null)
        {
            NGUITools.SetActive(garageContainer, this._local);
        }
        if (this._local)
        {
            this.SetupLocalPlayerContainer();
            this.SetupGarageContainer();
        }
        else
        {
            this.SetupOtherPlayerContainer();
        }
    }

    private void SetupGarageContainer()
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(this._bottomContainer, "GarageButton");
        if (objectExactMatch != null)
        {
            UnityEngine.GameObject gameObject;
            BoxCollider collider = EB.Util.FindComponent<BoxCollider>(objectExactMatch);
            if (collider != null)
            {
                gameObject = collider.gameObject;
                // The top screen is read before the tooltip and popup layers are cleared. Example:
                // with Garage_Screen already on top, only the profile window, tooltips and popups
                // close. From any other top screen, or with no screen at all, every screen closes
                // and MainMenu_Screen then Garage_Screen are opened, with the OnFeGarageStart
                // sequence event activated between the two.
                UIEventListener.Get(gameObject).onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, go => {
                    this._parent.CloseWindow();
                    WindowManager.WindowInfo topScreen = WindowManager.Instance.Peek(FastWindowLayer.Screen);
                    WindowManager.Instance.CloseAll(FastWindowLayer.Tooltip, null);
                    WindowManager.Instance.CloseAll(FastWindowLayer.Popup, null);
                    if ((topScreen == null) || (topScreen.name != "Garage_Screen"))
                    {
                        WindowManager.Instance.CloseAll(FastWindowLayer.Screen, null);
                        WindowManager.Instance.Open(FastWindowLayer.Screen, "MainMenu_Screen", null, null, false);
                        EB.Sequence.Component.Activate(base.gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));
                        WindowManager.Instance.Open(FastWindowLayer.Screen, "Garage_Screen", null, null, false);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Wires the options button, searched from the panel root, so that a click runs OnOptions.
    /// </summary>
    private void SetupLocalPlayerContainer()
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonOptions");
        BoxCollider collider = EB.Util.FindComponent<BoxCollider>(objectExactMatch);
        GameObject gameObject = collider.gameObject;
        UIEventListener.Get(gameObject).onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, go => this.OnOptions());
    }

    /// <summary>
    /// The crew and friend buttons are each either wired or hidden, based on a FastUtils check
    /// against the viewed player's id. The handlers read this._id when clicked, so they act on
    /// whichever id SetData stored most recently.
    /// </summary>
    private void SetupOtherPlayerContainer()
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(this._bottomContainer, "CrewInviteButton");
        if (FastUtils.CanInviteToCrew(this._id))
        {
            SharedComponentButtonInputHandler crewHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch);
            crewHandler.onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, go => FastUtils.InviteToCrew(this, this._id, null));
        }
        else
        {
            NGUITools.SetActive(objectExactMatch, false);
        }
        UnityEngine.GameObject friendButton = EB.Util.GetObjectExactMatch(this._bottomContainer, "FriendInviteButton");
        if (FastUtils.CanAddFriend(this._id))
        {
            SharedComponentButtonInputHandler friendHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(friendButton);
            if (friendHandler != null)
            {
                friendHandler.onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, go => FastUtils.AddFriend(this, this._id, null));
            }
        }
        else
        {
            NGUITools.SetActive(friendButton, false);
        }
        UnityEngine.GameObject messageButton = EB.Util.GetObjectExactMatch(this._bottomContainer, "MessageButton");
        if (messageButton != null)
        {
            bool isFriend;
            SharedComponentButtonInputHandler messageHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(messageButton);
            if (messageHandler != null)
            {
                // The message handler is enabled only when the chat manager reports the viewed
                // player as a friend.
                isFriend = Hub.Instance.ChatManager.IsFriend(this._id);
                messageHandler.SetEnabled(isFriend);
            }
            NGUITools.SetActive(messageButton, false);
        }
    }

    /// <summary>
    /// The title key comes from the profile's gameData "title" entry. An absent key gives an empty
    /// string, a value that is not a string gives null, and either is passed to
    /// UserTitleManager.GetTitle.
    /// </summary>
    private void SetupPlayerInfo()
    {
        string str = !this._profile.gameData.ContainsKey("title") ? string.Empty : (this._profile.gameData["title"] as string);
        this._titleButton = EB.Util.FindComponent<UserTitleButton>(this._titleContainer);
        // TitleButtonInputHandler is passed as the click action, but UserTitleButton installs a
        // click handler only when _local is true.
        this._titleButton.SetupButton(UserTitleManager.Instance.GetTitle(str), this._local, EB.SafeAction.Wrap(this, new EB.Action(this.TitleButtonInputHandler)));
        // A profile still carrying the default user name shows the local user name instead.
        string text = (this._profile.name != Setup.Instance.DefaultUserName) ? this._profile.name : Setup.Instance.GetLocalUserName();
        EB.UIUtils.SetLabelContents(base.gameObject, "PlayerName", text, true);
        // The "hrk" stat falls back to 1. Example: a profile without that stat shows "1" in the
        // rank label.
        int intStat = this._profile.GetIntStat("hrk", 1);
        EB.UIUtils.SetLabelContents(this._rankContainer, "RankDisplayLabel", intStat.ToString(), true);
    }

    /// <summary>
    /// Missing widgets are skipped. The car count uses the "car" stat with a default of 0, and the
    /// cap uses the "maxcars" resource formatted through ID_UI_COMMON_MAX_VALUE.
    /// </summary>
    private void SetupStatsContainer()
    {
        StreetCreditWidget widget = EB.Util.FindComponent<StreetCreditWidget>(this._statsContainer);
        if (widget != null)
        {
            widget.SetData(this._profile.GetIntStat("stc", 0));
        }
        EB.UIUtils.SetLabelContents(this._statsContainer, "CarCountLabel", this._profile.GetIntStat("car", 0).ToString(), true);
        EB.UIUtils.SetLabelContents(this._statsContainer, "CarMaxLabel", EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", new object[] { this._profile.resources.GetAmount("maxcars") }), true);
        XPWidget widget2 = EB.Util.FindComponent<XPWidget>(this._statsContainer);
        if (widget2 != null)
        {
            widget2.SetData(this._profile);
        }
    }

    /// <summary>
    /// Activates the selector object and plays the in-transition, even when no TitleSelector
    /// component is found. The callback given to the selector applies a non-null chosen title to
    /// the button, then plays the out-transition, and on completion deactivates the selector and
    /// clears titleOpen. A null title closes the selector and leaves the button unchanged.
    /// </summary>
    private void TitleButtonInputHandler()
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "TitleSelector");
        if (objectExactMatch != null)
        {
            NGUITools.SetActive(objectExactMatch, true);
            this.selector = EB.Util.FindComponent<TitleSelector>(objectExactMatch);
            if (this.selector != null)
            {
                this.selector.Setup(EB.SafeAction.Wrap<UserTitle>(this, title => {
                    if (title != null)
                    {
                        this._titleButton.SetTitle(title, this._local);
                    }
                    this._transition.PlayTransitionByName(kTransitionOut, EB.SafeAction.Wrap(this, delegate {
                        NGUITools.SetActive(objectExactMatch, false);
                        this.titleOpen = false;
                    }), false);
                }));
            }
            this._transition.PlayTransitionByName("TitleSelector-In", EB.SafeAction.Wrap(this, delegate {
                this.titleOpen = true;
            }), false);
        }
    }
}
