/*
 * Tracks, for each friend, when the local player last read and last cleared their private chat,
 * and uses those timestamps to split friends' private rooms into unread and read inbox lists. The
 * timestamps live in _pcData, keyed by player Id. Read and Clear stamp EB.Time.Now into an entry,
 * creating the entry if it is missing, and then save. Start registers the component with the
 * save/load manager: Save writes every entry under "pcd", and Load rebuilds the dictionary from
 * that table. Both inbox queries skip muted friends, missing rooms and empty rooms, and judge each
 * room only by its last message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class PrivateMessageManager : MonoBehaviour, ISaveLoadInterface
{
	/// <summary>
	/// Each entry holds the two timestamps for one channel, stored under "tsr" and "tsc". A missing
	/// table or key yields 0, which is older than any positive message timestamp.
	/// </summary>
	public class PrivateChannelData
	{
		public int tsRead;
		public int tsClear;

		public PrivateChannelData(Hashtable data = null)
		{
			if(data == null)
				data = Dot.EmptyObject;
			
			tsRead = Dot.Integer("tsr", data, 0);
			tsClear = Dot.Integer("tsc", data, 0);
		}

		public Hashtable ToHashtable()
		{
			Hashtable ht = new Hashtable();
			ht.Add("tsr", tsRead);
			ht.Add("tsc", tsClear);
			return ht;
		}
	}

	public class InboxData
	{
		public EB.Sparx.Id playerId;
		public EB.Sparx.ChatItem lastMessage;
	}

    public static PrivateMessageManager Instance { get; private set; }

	private Dictionary<EB.Sparx.Id, PrivateMessageManager.PrivateChannelData> _pcData = new Dictionary<Id, PrivateChannelData>();
	ChatManager _chatMan;

	void Awake()
	{
        // Instance points at whichever component ran Awake most recently.
        Instance = this;
		_chatMan = Hub.Instance.ChatManager;
	}

	void Start()
	{
		Hub.Instance.SaveLoadManager.Register(this);
	}

	/// <summary>
	/// The returned coroutine is ignored by the callers in this class, so they never wait for the
	/// save.
	/// </summary>
	Coroutine Save()
	{
		return Hub.Instance.SaveLoadManager.Save(this);
	}

	#region Data Accessors

	private void ResetData()
	{
		_pcData.Clear();
	}

	public PrivateChannelData GetPrivateChannelData(Id playerId)
	{
		PrivateChannelData pcd = null;
		// Returns null, not a default object, for a player with no stored entry.
		_pcData.TryGetValue(playerId, out pcd);
		return pcd;
	}
		
	public List<InboxData> GetMessagesFromUnreadFriends()
	{
		List<InboxData> inbox = new List<InboxData>();

		Id[] friends = Hub.Instance.ChatManager.Friends;

		foreach(Id f in friends)
		{
			if(Profile.Instance.IsMuted(f))
				continue;
			
			PrivateChannelData pcd = null;
			_pcData.TryGetValue(f, out pcd);
			
			ChatRoom pcr = _chatMan.GetPrivateRoom(f);
			if(pcr == null)
				continue;
			
			ChatList cl = pcr.list;
			
			if(cl.Count == 0)
				continue;
			
			ChatItem last = cl[cl.Count-1];
			
			if(last == null)
				continue;
			
			// A missing entry counts as unread; e.g. with tsRead 100, a last message at ts 120 is
			// unread and one at ts 100 is read.
			bool read = (pcd != null) && pcd.tsRead >= last.ts;
			
			if(!read)
			{
				var inboxData = new InboxData();
				inboxData.playerId = f;
				inboxData.lastMessage = last;
				inbox.Add(inboxData);
			}
		}

		inbox.Sort(SortByTimeStamp);
		return inbox;
	}

	public List<InboxData> GetMessagesFromReadFriends()
	{
		List<InboxData> inbox = new List<InboxData>();

		Id[] friends = Hub.Instance.ChatManager.Friends;

		foreach(Id f in friends)
		{
			if(Profile.Instance.IsMuted(f))
				continue;
			
			PrivateChannelData pcd = null;
			_pcData.TryGetValue(f, out pcd);
			
			// Unlike the unread list, a friend with no stored entry never appears here.
			if(pcd == null)
				continue;
			
			ChatRoom pcr = _chatMan.GetPrivateRoom(f);
			if(pcr == null)
				continue;
			
			ChatList cl = pcr.list;
			
			if(cl.Count == 0)
				continue;
			
			ChatItem last = cl[cl.Count-1];
			
			if(last == null)
				continue;
			
			// Listed only if read and not cleared since; e.g. with tsClear 50 and tsRead 100, a
			// last message at 80 is listed, and a Clear at 110 drops it until a newer message
			// arrives and is read.
			if(pcd.tsClear <= last.ts && pcd.tsRead >= last.ts)
			{
				var inboxData = new InboxData();
				inboxData.playerId = f;
				inboxData.lastMessage = last;
				inbox.Add(inboxData);
			}
		}

		inbox.Sort(SortByTimeStamp);
		return inbox;
	}

	/// <summary>
	/// Ascending order, so the friend with the oldest last message comes first.
	/// </summary>
	private static int SortByTimeStamp(InboxData x, InboxData y)
	{
		return x.lastMessage.ts.CompareTo(y.lastMessage.ts);
	}

	public void Read(Id playerId)
	{
		PrivateChannelData pcd = null;
		_pcData.TryGetValue(playerId, out pcd);
		if(pcd == null)
			pcd = new PrivateChannelData();

		pcd.tsRead = EB.Time.Now;
        // The write-back is needed because a newly created entry is not in the dictionary yet.
        _pcData[playerId] = pcd;
		Save();
	}

	/// <summary>
	/// Passing save false lets a caller clear several channels without saving after each one.
	/// </summary>
	public void Clear(Id playerId, bool save = true)
	{
		PrivateChannelData pcd = null;
		_pcData.TryGetValue(playerId, out pcd);
		if(pcd == null)
			pcd = new PrivateChannelData();

		pcd.tsClear = EB.Time.Now;
        _pcData[playerId] = pcd;

		if(save)
		{
			Save();
		}
	}

	public void ClearAllRead()
	{
		List<InboxData> inbox = GetMessagesFromReadFriends();
		foreach(var item in inbox)
		{
			if(item.lastMessage != null)
			{
				Clear(item.playerId, false);
				Save();
			}
		}
	}

	#endregion

	#region Save & Load

	public IEnumerator Save(Id userId, Hashtable data)
	{
        var ht = new Hashtable();

        foreach( var kvp in _pcData )
        {
            // Keys are the Id's raw Value, which Load turns back into an Id.
            ht.Add(kvp.Key.Value, kvp.Value.ToHashtable());
        }

		data["pcd"] = ht;
		yield break;
	}
		
	public IEnumerator Load(Id userId, Hashtable data)
	{
		// Clearing first stops entries from an earlier load from surviving, and it keeps Add from
		// throwing on a duplicate key.
		ResetData();

        Hashtable ht = Dot.Object("pcd", data, new Hashtable());
        foreach(DictionaryEntry entry in ht)
        {
			// Each value must be a Hashtable, or the cast throws.
			_pcData.Add(new Id(entry.Key), new PrivateChannelData((Hashtable)entry.Value));
        }

		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}

	public string Key { get { return "pm"; } }
	public bool PostLoadSaveRequired { get { return false; } }

	#endregion
}
