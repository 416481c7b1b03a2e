/*
 * Debug panels for social features, drawn with Unity's immediate-mode GUILayout: alliances, user
 * search and friends, chat rooms, alliance help requests for active mechanic tasks, a matinee
 * stage test and active buffs. Each Draw_ method reads current state from the hub's managers
 * (alliance DB, profile cache, chat rooms, invites) on every GUI pass and starts async requests
 * from buttons. Most request callbacks ignore their results, so changes appear when a later pass
 * reads the updated manager state. Sub-screens of the alliance and user panels are chosen by the
 * alliancesMode and usersMode fields. Typed form text is kept in fields so it survives between
 * passes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class DebugMenu : MonoBehaviour {

    /// <summary>
    /// Draws the alliance panel as a small state machine on alliancesMode: Main shows the current
    /// alliance or the create and join entry points, Join lists recommended and searched alliances,
    /// and Create and Update edit a shared form. Only one branch draws per pass.
    /// </summary>
    void Draw_Alliances()
	{
        switch (alliancesMode)
        {
            case AlliancesMode.Main:
                if (GUILayout.Button("Refresh"))
                {
                    // The callback ignores err and db; the refreshed alliance is seen only when a
                    // later pass reads AlliancesManager.DB.currentAlliance below.
                    EB.Sparx.Hub.Instance.AlliancesManager.Refresh((err, db) =>
                                                                   {
                    });
                }

                // This is read fresh each pass, so the panel switches between the alliance view
                // and the "none" view according to whatever currentAlliance holds at that moment.
                EB.Sparx.Alliance alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
                if (alliance != null)
                {
                    EB.Sparx.AllianceMember localMember = alliance.GetLocalMember();

                    GUILayout.Label("Alliance: " + alliance.name);
                    GUILayout.Label("aid: " + alliance.aid);
                    GUILayout.Label("tag: " + alliance.tag);
                    GUILayout.Label("message: " + alliance.msg);
                    GUILayout.Label("language: " + alliance.language);
                    GUILayout.Label("locale: " + alliance.locale);
                    GUILayout.Label("localizedCountry: " + alliance.localizedCountry);
                    GUILayout.Label("isPublic: " + alliance.IsPublic());

                    GUILayout.Label("data: " + buildDataString(alliance.data) );

                    if (localMember != null)
                    {
                        // Falls back to the raw rank string when the DB has no matching rank, so
                        // an unknown rank still shows as its id rather than blank.
                        EB.Sparx.AllianceRank localRank = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetRank(localMember.rank);
                        string rankname = localRank != null ? localRank.localizedName : localMember.rank;
                        GUILayout.Label("rank: " + rankname);

                        // Builds a comma-separated list, adding the separator after every item but
                        // the last. For example, entitlements ["promote","kick"] give "promote,
                        // kick", and an empty list gives "none".
                        string entStr = localMember.entitlements.Count > 0 ? string.Empty : "none";
                        for (int i = 0; i < localMember.entitlements.Count; ++i)
                        {
                            entStr += localMember.entitlements[i];
                            if (i < localMember.entitlements.Count - 1)
                                entStr += ", ";
                        }
                        GUILayout.Label("entitlements: " + entStr);
                    }

                    GUILayout.Label("members:");
                    for (int i = 0; i < alliance.members.Count; ++i)
                    {
                        // Everything up to the EndHorizontal after the Profile button lands on one
                        // row. The Begin and End calls must stay paired for GUILayout's layout to
                        // work.
                        GUILayout.BeginHorizontal();
                        EB.Sparx.AllianceMember member = alliance.members[i];
                        GUILayout.Label("    " + member.uid +" name:" + member.name + " rank:" +member.rank );

                        // Rank and kick actions are offered only on other members' rows, never on
                        // the local player's own row.
                        if (!member.IsLocal())
                        {
                            EB.Sparx.AllianceRank localUserRank = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetRank(localMember.rank);
                            EB.Sparx.AllianceRank memberRank = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetRank(member.rank);
                            EB.Sparx.AllianceRank nextRank = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetNextRank(memberRank);
                            EB.Sparx.AllianceRank prevRank = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetPreviousRank(memberRank);
                            // Promotion needs a next rank whose value is strictly below the local
                            // player's rank value. Example: with a local value of 3 and a member
                            // whose next rank has value 2, 2 < 3 holds and Promote shows. A member
                            // whose next rank has value 3 would reach the local rank, so no button
                            // appears.
                            bool promoteAllowed = nextRank != null && nextRank.value < localUserRank.value;
                            if (promoteAllowed && localMember.HasEntitlement("promote"))
                            {
                                if (GUILayout.Button("Promote"))
                                    EB.Sparx.Hub.Instance.AlliancesManager.PromoteMember(member.uid, nextRank.name, (err, locErr, db) =>
                                                                                         {
                                    });
                            }
                            // Unlike promotion, demotion is not compared with the local rank here.
                            // It needs only a previous rank to exist and the "demote" entitlement.
                            if (prevRank != null && localMember.HasEntitlement("demote"))
                            {
                                if (GUILayout.Button("Demote"))
                                    EB.Sparx.Hub.Instance.AlliancesManager.DemoteMember(member.uid, prevRank.name, (err, locErr, db) =>
                                                                                        {
                                    });
                            }
                            if (localMember.HasEntitlement("kick"))
                            {
                                if (GUILayout.Button("Kick"))
                                    EB.Sparx.Hub.Instance.AlliancesManager.KickMember(member.uid, (err, locErr, db) =>
                                                                                      {
                                    });
                            }

                        }

                        // Kick / promote / demote buttons

                        if (GUILayout.Button("Profile"))
                        {
                            // The fetched profile is not used in the callback. Once the manager
                            // holds it, GetCachedProfile below returns it and the details draw
                            // under this member's row.
                            bool allowStale =false;
                            EB.Sparx.Hub.Instance.UserProfileManager.GetProfile(member.uid, allowStale, (err, profile) =>
                                                                                {
                            });
                        }

                        GUILayout.EndHorizontal();

                        EB.Sparx.UserProfile memberProfile = EB.Sparx.Hub.Instance.UserProfileManager.GetCachedProfile(member.uid);
                        if (memberProfile != null)
                        {
                            DrawUserProfile(memberProfile);
                        }
                    }

                    // The Update screen is reachable when the local member holds any one of the
                    // four change entitlements. The screen itself sends every field, whichever
                    // entitlement is held.
                    if (localMember.HasEntitlement("change_name")||
                        localMember.HasEntitlement("change_tag")||
                        localMember.HasEntitlement("change_msg")||
                        localMember.HasEntitlement("change_pub"))
                    {
                        if (GUILayout.Button("Update Alliance"))
                        {
                            alliancesMode = AlliancesMode.Update;
                        }
                    }

                    if (GUILayout.Button("Leave Alliance"))
                    {
                        EB.Sparx.Hub.Instance.AlliancesManager.LeaveAlliance((err, db) =>
                                                                             {
                        });
                    }
                }
                else
                {
                    GUILayout.Label("Alliance: none ");
                    if (GUILayout.Button("Create Alliance"))
                    {
                        alliancesMode = AlliancesMode.Create;
                    }
                    if (GUILayout.Button("Join Alliance"))
                    {
                        alliancesMode = AlliancesMode.Join;
                    }
                }
                break;

            // Join screen: shows the join cost, recommended alliances and a name/tag search. Each
            // result row offers Join or Request Join.
            case AlliancesMode.Join:
                if (GUILayout.Button("Up"))
                {
                    alliancesMode = AlliancesMode.Main;
                }

                // Only the first joinCost entry is shown, and nothing is shown when the list is
                // empty.
                if (EB.Sparx.Hub.Instance.AlliancesManager.DB.config.joinCost.Count > 0)
                {
                    GUILayout.Label("Join Cost: " + EB.Sparx.Hub.Instance.AlliancesManager.DB.config.joinCost[0]);
                }

                if (GUILayout.Button("Get Recommended"))
                {
                    // The callback does nothing; the loop below draws DB.recommendedResults on
                    // every pass.
                    EB.Sparx.Hub.Instance.AlliancesManager.FindRecommendedAlliances((err, db) =>
                                                                                    {
                    });
                }
                
                List<EB.Sparx.Alliance> recList = EB.Sparx.Hub.Instance.AlliancesManager.DB.recommendedResults;
                for (int i = 0; i < recList.Count; ++i)
                {
                    GUILayout.BeginHorizontal();

                    GUILayout.Label("[" + recList[i].tag + "] " + recList[i].name + " - Size: " + recList[i].numMembers + " - " + recList[i].localizedCountry);
                    // The direct Join button appears only for public alliances, while Request Join
                    // is offered for every listed alliance.
                    if (recList[i].IsPublic())
                    {
                        if (GUILayout.Button("Join"))
                        {
                            // The callback returns to Main whatever err holds, so a failed join
                            // also leaves the Join screen.
                            EB.Sparx.Hub.Instance.AlliancesManager.JoinAlliance(recList[i].aid, (err, db) =>
                                                                                { 
                                alliancesMode = AlliancesMode.Main;
                            });
                        }
                    }
                    if (GUILayout.Button("Request Join"))
                    {
                        EB.Sparx.Hub.Instance.AlliancesManager.RequestJoinAlliance(recList[i].aid, (err, locErr, db) =>
                                                                                   { 
                            alliancesMode = AlliancesMode.Main;
                        });
                    }
                    GUILayout.EndHorizontal();
                    // Each result's members are listed beneath its row, outside the horizontal
                    // group.
                    for (int j = 0; j < recList[i].members.Count; j++)
                    {
                        GUILayout.Label(recList[i].members[j].name + " rank: " + recList[i].members[j].rank);
                    }
                }

                GUILayout.Label("=======================================================");
                GUILayout.Label("Name");
                // TextField returns the edited text, and assigning it back to the field is what
                // keeps the typing from one pass to the next.
                allianceSearchName = GUILayout.TextField(allianceSearchName);
                GUILayout.Label("Tag");
                allianceSearchTag = GUILayout.TextField(allianceSearchTag);

                if (GUILayout.Button("Search"))
                {
                    // Search uses the name and tag fields. Its results are read from
                    // DB.searchResults below and drawn in the same row layout as the recommended
                    // list.
                    EB.Sparx.Hub.Instance.AlliancesManager.FindAlliances(allianceSearchName, allianceSearchTag, null, false, 7, (err,db) =>
                                                                         {
                    });
                }

                List<EB.Sparx.Alliance> searchList = EB.Sparx.Hub.Instance.AlliancesManager.DB.searchResults;
                for (int i = 0; i < searchList.Count; ++i)
                {
                    GUILayout.BeginHorizontal();

                    GUILayout.Label("[" + searchList[i].tag + "] " + searchList[i].name + " - Size: " + searchList[i].numMembers + " - " + searchList[i].localizedCountry);
                    if (searchList[i].IsPublic())
                    {
                        if (GUILayout.Button("Join"))
                        {
                            EB.Sparx.Hub.Instance.AlliancesManager.JoinAlliance(searchList[i].aid, (err, db) =>
                                                                                {
                                alliancesMode = AlliancesMode.Main;
                            });
                        }
                    }
                    if (GUILayout.Button("Request Join"))
                    {
                        EB.Sparx.Hub.Instance.AlliancesManager.RequestJoinAlliance(searchList[i].aid, (err, locErr, db) =>
                                                                                   { 
                            alliancesMode = AlliancesMode.Main;
                        });
                    }
                    GUILayout.EndHorizontal();
                    for (int j = 0; j < searchList[i].members.Count; j++)
                    {
                        GUILayout.Label(searchList[i].members[j].name + " rank: " + searchList[i].members[j].rank);
                    }
                }
                break;

            case AlliancesMode.Create:
                if (GUILayout.Button("Up"))
                {
                    alliancesMode = AlliancesMode.Main;
                }
                // As with the join cost, only the first createCost entry is shown, and only when
                // the list is not empty.
                if (EB.Sparx.Hub.Instance.AlliancesManager.DB.config.createCost.Count > 0)
                {
                    GUILayout.Label("Create Cost: " + EB.Sparx.Hub.Instance.AlliancesManager.DB.config.createCost[0]);
                }

                GUILayout.Label("Name");
                allianceCreateName = GUILayout.TextField(allianceCreateName);
                GUILayout.Label("Tag");
                allianceCreateTag = GUILayout.TextField(allianceCreateTag);
                GUILayout.Label("Message");
                allianceCreateMsg = GUILayout.TextField(allianceCreateMsg);
                allianceCreateIsPublic = GUILayout.Toggle(allianceCreateIsPublic, "Public");
                if(GUILayout.Button("Create"))
                {
                    EB.Sparx.AllianceCreateData data = new EB.Sparx.AllianceCreateData();
                    data.name = allianceCreateName;
                    data.tag = allianceCreateTag;
                    data.msg = allianceCreateMsg;
                    // The toggle maps to pubType "o" when public and "p" otherwise. Update mode
                    // uses the same mapping.
                    data.pubType = allianceCreateIsPublic ? "o" : "p";

                    // The callback returns to Main whatever err holds. The form fields are not
                    // cleared, so their text reappears when Create or Update is opened again.
                    EB.Sparx.Hub.Instance.AlliancesManager.CreateAlliance(data, (err,db) =>
                                                                          {
                        alliancesMode = AlliancesMode.Main;
                    });

                }
                break;
            case AlliancesMode.Update:
                if (GUILayout.Button("Up"))
                {
                    alliancesMode = AlliancesMode.Main;
                }

                // Update shares the allianceCreate* fields with Create, and nothing here loads the
                // current alliance's values. The form therefore starts with whatever was last
                // typed on either screen.
                GUILayout.Label("Name");
                allianceCreateName = GUILayout.TextField(allianceCreateName);
                GUILayout.Label("Tag");
                allianceCreateTag = GUILayout.TextField(allianceCreateTag);
                GUILayout.Label("Message");
                allianceCreateMsg = GUILayout.TextField(allianceCreateMsg);
                allianceCreateIsPublic = GUILayout.Toggle(allianceCreateIsPublic, "Public");
                if(GUILayout.Button("Update"))
                {
                    EB.Sparx.AllianceCreateData data = new EB.Sparx.AllianceCreateData();
                    data.name = allianceCreateName;
                    data.tag = allianceCreateTag;
                    data.msg = allianceCreateMsg;
                    data.pubType = allianceCreateIsPublic ? "o" : "p";

                    // UpdateAlliance receives all four values in one AllianceCreateData, built the
                    // same way as the create request.
                    EB.Sparx.Hub.Instance.AlliancesManager.UpdateAlliance(data, (err,db) =>
                                                                          {
                        alliancesMode = AlliancesMode.Main;
                    });

                }
                break;
		}
	}

	/// <summary>
	/// Draws the user panel, switching on usersMode between a menu, a name search with profile and
	/// friend actions, and the friends list.
	/// </summary>
	void Draw_Users()
	{
        switch (usersMode)
        {
		case UsersMode.Main:
                if (GUILayout.Button("Find"))
                {
                    usersMode = UsersMode.Find;
                }
                if (GUILayout.Button("Friends"))
                {
                    usersMode = UsersMode.Friends;
                }
                break;

		case UsersMode.Find:
                if (GUILayout.Button("Up"))
                {
                    usersMode = UsersMode.Main;
                }

                GUILayout.Label("Name");
                userSearchName = GUILayout.TextField(userSearchName);

                if (GUILayout.Button("Search"))
                {
                    // The callback does nothing with its results; the loop below reads
                    // UserProfileManager.searchResults on each pass.
                    EB.Sparx.Hub.Instance.UserProfileManager.FindProfiles(userSearchName, 10, (err, profiles) =>
                                                                          {
                    });
                }

                List<EB.Sparx.UserProfile> list = EB.Sparx.Hub.Instance.UserProfileManager.searchResults;
                for (int i = 0; i < list.Count; ++i)
                {
                    GUILayout.BeginHorizontal();
                    string aliasStr = list[i].name;
                    // Only a tag that differs from string.Empty adds the bracket prefix. For
                    // example, tag "XY" with name "Pilot" shows "[XY]Pilot".
                    if (list[i].tag != string.Empty)
                    {
                        aliasStr = "[" + list[i].tag + "]" + list[i].name;
                    }
                    GUILayout.Label(list[i].uid + " - " + aliasStr);

                    if (GUILayout.Button("Profile"))
                    {
                        bool allowStale = false;
                        EB.Sparx.Hub.Instance.UserProfileManager.GetProfile(list[i].uid, allowStale, (err, p) =>
                                                                            {
                        });
                    }

                    // Friend status is chosen in order. An existing friend shows "Friends";
                    // otherwise a "friend_join" invite found for this uid shows "Friends Pending";
                    // otherwise the invite button is drawn.
                    EB.Sparx.Invite invite = EB.Sparx.Hub.Instance.InvitesManager.GetInvite(list[i].uid, "friend_join");
                    bool isfriend = EB.Sparx.Hub.Instance.ChatManager.IsFriend(list[i].uid);
                    if (isfriend)
                    {
                        GUILayout.Box("Friends");
                    }
                    else if (invite != null)
                    {
                        GUILayout.Box("Friends Pending");
                    }
                    else
                    {
                        if(GUILayout.Button("Invite to Friends"))
                        {
                            EB.Sparx.Hub.Instance.ChatManager.InviteToFriends(list[i].uid, (err ) =>
                                                                              { 
                            });
                        }
                    }
                    GUILayout.EndHorizontal();

                    // Profile details and the alliance line appear only for users already in the
                    // profile cache, for example after their Profile button was pressed.
                    EB.Sparx.UserProfile profile = EB.Sparx.Hub.Instance.UserProfileManager.GetCachedProfile(list[i].uid);
                    if (profile != null)
                    {
                        string allianceName = profile.alliance != null ? profile.alliance.name : "none";
                        GUILayout.Label("          Alliance:" + allianceName);
                        DrawUserProfile(profile);
                    }
                }
                break;

		case UsersMode.Friends:
                if (GUILayout.Button("Up"))
                {
                    usersMode = UsersMode.Main;
                }

                // The friends list holds only Ids, and names come from the profile cache. A friend
                // whose profile is not cached shows just the id followed by " - ".
                EB.Sparx.Id[] fList = EB.Sparx.Hub.Instance.ChatManager.Friends;
                for (int i = 0; i < fList.Length; ++i)
                {
                    EB.Sparx.UserProfile profile = EB.Sparx.Hub.Instance.UserProfileManager.GetCachedProfile(fList[i]);
                    string aliasStr = profile != null ? profile.name : string.Empty;
                    if (profile != null && profile.tag != string.Empty)
                    {
                        aliasStr = "[" + profile.tag + "]" + profile.name;
                    }
                    string nameStr = fList[i] + " - " + aliasStr;

                    GUILayout.BeginHorizontal();
                    GUILayout.Label(nameStr);
                    if (GUILayout.Button("Profile"))
                    {
                        bool allowStale = false;
                        EB.Sparx.Hub.Instance.UserProfileManager.GetProfile(fList[i], allowStale, (err, prof) =>
                                                                            {
                        });
                    }

                    if (GUILayout.Button("Remove from Friends"))
                    {
                        // The callback does nothing; the list is re-read from ChatManager.Friends
                        // on every pass.
                        EB.Sparx.Hub.Instance.ChatManager.RemoveFromFriends(fList[i], (err) =>
                                                                            { 
                        });
                    }

                    GUILayout.EndHorizontal();

                    if (profile != null)
                    {
                        string allianceName = profile.alliance != null ? profile.alliance.name : "none";
                        GUILayout.Label("          Alliance:" + allianceName);
                        DrawUserProfile(profile);
                    }
                }
                break;
		}
	}
	
	/// <summary>
	/// Draws chat state: a ban notice for the "global" room, the alliance chat and activity rooms
	/// when the player is in an alliance, and the default room.
	/// </summary>
	void Draw_Chat()
	{
        if (EB.Sparx.Hub.Instance.ChatManager.IsBanned("global"))
        {
            // A permanent ban is checked first; the countdown is shown only for a ban that is not
            // permanent.
            if (EB.Sparx.Hub.Instance.ChatManager.IsBanPermanent("global"))
                GUILayout.Label("Global Room banned permanently");
            else
                GUILayout.Label("Global Room banned countdown: " + EB.Sparx.Hub.Instance.ChatManager.GetBanExpiryCountdown("global"));
        }

        EB.Sparx.Alliance a = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
        if (a != null)
        {
            // Rooms are looked up by the friendly names the alliance provides. A null result
            // simply skips that room's section.
            EB.Sparx.ChatRoom room = EB.Sparx.Hub.Instance.ChatManager.GetRoomByFriendlyName(a.GetChatRoomName() );
            if (room != null)
            {
                if (GUILayout.Button("Send Alliance Chat Message"))
                {
                    // Sends a fixed test message addressed by the room's name, not by its friendly
                    // name.
                    EB.Sparx.Hub.Instance.ChatManager.Send(room.name, "Hello crew!" );
                }
                for (int i = 0; i < room.list.Count; ++i)
                {
                    // Each entry shows the sender's name and the filtered message text.
                    GUILayout.Label(room.list[i].name + " - " + room.list[i].filtered);
                }
            }



            EB.Sparx.ChatRoom activityRoom = EB.Sparx.Hub.Instance.ChatManager.GetRoomByFriendlyName(a.GetActivityRoomName());
            if (activityRoom != null)
            {
                GUILayout.Box("Alliance Activity Feed");

                for (int i = 0; i < activityRoom.list.Count; ++i)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(activityRoom.list[i].filtered);
                    string callToActionUrl = activityRoom.list[i].callToActionUrl;
                    // The Call To Action button shows only when the entry's URL differs from
                    // string.Empty. Pressing it hands the URL to URLManager.HandleUrl.
                    if (callToActionUrl != string.Empty)
                    {
                        if (GUILayout.Button("Call To Action"))
                        {
                            EB.Sparx.Hub.Instance.URLManager.HandleUrl(callToActionUrl);
                        }
                    }
                    GUILayout.EndHorizontal();
                }
            }

        }

        // The default room is drawn whether or not the player is in an alliance.
        EB.Sparx.ChatRoom worldRoom = EB.Sparx.Hub.Instance.ChatManager.DefaultRoom;
        if (worldRoom != null)
        {

            if (GUILayout.Button("Send Global Chat Message"))
            {
                EB.Sparx.Hub.Instance.ChatManager.Send(worldRoom.name, "Hello world!" );
            }
            for (int i = 0; i < worldRoom.list.Count; ++i)
            {
                GUILayout.Label(worldRoom.list[i].name + " - " + worldRoom.list[i].filtered);
            }
        }
	}

    /// <summary>
    /// Lets the player ask alliance members for help with each active mechanic task, or shows why
    /// that is not possible.
    /// </summary>
    void Draw_RequestHelp()
    {
        // There are three early exits, in order: no alliance, no "request" entitlement, no active
        // mechanics. Each draws one label and nothing more.
        EB.Sparx.Alliance a = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
        if (a == null)
        {
            GUILayout.Label("Join an alliance to request help");
            return;
        }

        EB.Sparx.AllianceMember member = a.GetLocalMember();
        if (!member.HasEntitlement("request"))
        {
            GUILayout.Label("You do not have the entitlement required to request help");
            return;
        }

        List<PerformanceUpgrades.MechanicsManager.MechanicInfo> mechs = PerformanceUpgrades.PerformanceUpgradeManager.Instance.MechanicsManager.Mechanics;

        if (mechs.Count == 0)
        {
            GUILayout.Label("No repairs or installs active");
            return;
        }

        for (int i = 0; i < mechs.Count; ++i)
        {
            PerformanceUpgrades.MechanicsManager.MechanicInfo info = mechs[i];

            // Tasks whose car OwnedCarsManager does not return are skipped without a label, since
            // the button text needs the car's recipe name.
            OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(info.CarId);
            if (car == null)
                continue;

            EB.Sparx.Invite pendingInvite = null;
            // Searches the sent requests for one whose "tid" data entry equals this task's TaskId,
            // and the first match wins. string.Empty is passed as the default when reading "tid".
            List<EB.Sparx.Invite> invites = EB.Sparx.Hub.Instance.InvitesManager.sentRequests;
            for (int j = 0; j < invites.Count; ++j)
            {
                string tid = EB.Dot.String("tid", invites[j].data, string.Empty);
                if (tid == info.TaskId)
                {
                    pendingInvite = invites[j];
                    break;
                }
            }

            // A matching request replaces the button with its status, showing the type and name
            // stored when it was sent and counts of accepted, rejected and remaining targets, for
            // example "a:2 r:1 remain:4". A task is not offered again while its request is in
            // sentRequests.
            if (pendingInvite != null)
            {
                string type = EB.Dot.String("type", pendingInvite.data, string.Empty);
                string name = EB.Dot.String("name", pendingInvite.data, string.Empty);
                GUILayout.Label("Pending " + type + " help request for " + name + " a:" + pendingInvite.acceptedTargets.Count +
                                " r:" + pendingInvite.rejectedTargets.Count + " remain:" + pendingInvite.remainingTargets.Count);

                continue;
            }

            // Only MAINTENANCE and UPGRADE tasks get a button; a task of any other type draws
            // nothing for its car.
            if (info.TaskType == PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE.MAINTENANCE)
            {
                if (GUILayout.Button("Request Repair Help - " + car.recipe.Name))
                {
                    // The table from GetHelpRequestData is extended with "type" and "name", which
                    // the pending branch above reads back. Hashtable.Add throws if either key is
                    // already present.
                    Hashtable data = info.GetHelpRequestData();
                    data.Add("type", "repair");
                    data.Add("name", car.recipe.Name);
                    EB.Sparx.Hub.Instance.AlliancesManager.RequestMembers("help", data, (err, locErr, db) =>
                                                                          { 
                    });
                }
            }
            else if (info.TaskType == PerformanceUpgrades.MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE)
            {
                if (GUILayout.Button("Request Install Help - " + car.recipe.Name))
                {
                    Hashtable data = info.GetHelpRequestData();
                    data.Add("type", "repair");
                    data.Add("name", car.recipe.Name);
                    EB.Sparx.Hub.Instance.AlliancesManager.RequestMembers("help", data, (err, locErr, db) =>
                                                                          {
                    });
                }
            }
        }
    }

	
	/// <summary>
	/// The Test button loads the MatineeStage prefab from Resources, instantiates it, renames the
	/// clone and calls Play(true) on its FastStage component.
	/// </summary>
	void Draw_Matinee()
	{
		if(GUILayout.Button("Test"))
		{
			GameObject stageprefab = Resources.Load("MatineeData/Stage/MatineeStage") as GameObject;
			// Each press makes another clone, and none are destroyed here. A missing prefab or
			// FastStage component makes Instantiate or the Play call throw.
			GameObject stageclone  = Instantiate(stageprefab) as GameObject;
			stageclone.name = "MatineeStage";
			
			FastStage fastStage = stageclone.GetComponent<FastStage>();
			fastStage.Play(true);
		}
	}

    /// <summary>
    /// Lists the resource manager's buffs, one box per buff that has not expired.
    /// </summary>
    void Draw_Buffs()
    {
        List<EB.Sparx.Buff> buffs = EB.Sparx.Hub.Instance.ResourcesManager.GetBuffs();
        // The count is taken before expired buffs are skipped. So 3 buffs with 1 expired show
        // "Buffs: 3" above two boxes.
        GUILayout.Label("Buffs: " + buffs.Count);

        for (int i = 0; i < buffs.Count; ++i)
        {
            EB.Sparx.Buff buff = buffs[i];
            if (buff.IsExpired())
                continue;

            string resType = EB.Dot.String("resType", buff.buffParams, string.Empty);
            string valueStr = "+" + buff.value + " " + buff.valueType.ToString();
            string expiresStr = " Expires:" + buff.GetExpiryCountdown();
            // The box text reads: localized name, then "+value valueType", buff type and the
            // "resType" parameter in parentheses, then scope and the expiry countdown.
            GUILayout.Box(buff.localizedName + " (" + valueStr + " " + buff.buffType + " " + resType + ") - " + buff.scope.ToString() + expiresStr);
        }
    }
}
