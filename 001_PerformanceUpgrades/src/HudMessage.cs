using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fixed ring of four feedback message slots with separate write and read positions.
/// </summary>
public class HudMessage
{
	//  message queue object and vars
	
	public class FeedbackMessage
	{
		public string massage; // public accessor to message
		public Color color; // public accessor to color
		public float displayTime; // public accessor to display time
		public float bonusAmt; // public accessor to display bonus 
		public bool stayOn; // if player has stopped drifting or not
		public AudioEvent audioEvent;
		
		/// <summary>
		/// Set on creation and cleared when fetched; a slot can be reused only once it is null or
		/// no longer dirty.
		/// </summary>
		public bool dirty; // verify whether this message is currently being pushed into the hud window, or if we need this object to process another message
		
		public FeedbackMessage(string messageContent, Color messageColor, float totalDisplayTime, float totalBonusAmt, bool isDrift, AudioEvent audioEvent)
		{
			massage = messageContent; 
			color = messageColor; 
			displayTime = totalDisplayTime; 
			bonusAmt = totalBonusAmt; 
			stayOn = isDrift; 
			dirty = true;
			this.audioEvent = audioEvent;
		}
	}
	
	private static int MESSAGE_LIST_CAPACITY = 4;
	private List<FeedbackMessage> _messageList;
	
	private int _nextMessageToBeFetched = 0;
	private int _nextEmptySlot = 0;
	private int _totalQueuedMessages = 0;
	
	public int TotalMessages
	{
		get{ return _totalQueuedMessages; }
	}
	
	// constructor that initializes the list that stores all the message slots
	public HudMessage()
	{
		_messageList = new List<FeedbackMessage>(MESSAGE_LIST_CAPACITY);
		
		for(int i = 0; i < MESSAGE_LIST_CAPACITY; ++i)
		{
			_messageList.Add(null);
		}
	}
	
	// function that add a new message into the message queue
	public void AddMessage(string message, Color color, float displayTime, float bonusAmt, bool isDrift, AudioEvent audioFeedback)
	{
		FeedbackMessage feedbackMessage = new FeedbackMessage(message, color, displayTime, bonusAmt, isDrift, audioFeedback);
		
		// When the ring is full the new message is dropped rather than overwriting an unread one.
		if (_messageList[_nextEmptySlot] == null || !_messageList[_nextEmptySlot].dirty)
		{
			_messageList[_nextEmptySlot] = feedbackMessage; 
			_nextEmptySlot = (_nextEmptySlot + 1) % MESSAGE_LIST_CAPACITY;
			++_totalQueuedMessages;
		}else{
			EB.Debug.Log("Requesting too many messages - Ignore the last message");
		}
	}

	// function that fetches the next message from the messageList
	public FeedbackMessage FetchMessage()
	{
		FeedbackMessage message = _messageList[_nextMessageToBeFetched];
		
		_messageList[_nextMessageToBeFetched].dirty = false;
		_nextMessageToBeFetched = (_nextMessageToBeFetched + 1) % MESSAGE_LIST_CAPACITY;
		--_totalQueuedMessages;
		
		return message;
	}
}
