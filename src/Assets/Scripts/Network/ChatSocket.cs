/*
 * Keeps a chat history capped at storeMax and sorted by time, and sends chat for the local player.
 * Incoming lobby events pass through OnLobbyChat to Recevice. Recevice drops messages carrying the
 * player's own name, builds a ChatMessage, stores it with Push, and then notifies chatHandler and
 * ReceviceCallBack. Talk sends a battle broadcast or a lobby_room_chat emit, then stores and
 * announces the player's own message locally the same way. Get and Find read the stored list. All
 * static members work through Instance, which is GlobalSocket.Chat.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Extension;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;
using SocketIO;

public class ChatSocket : MonoBehaviour
{
	[Serializable]
	public class ChatMessage
	{
		public string who;
		public int seat;
		public DateTime time;
		public string message;
		public string leaderPetId;
	}

	public class ChatEvent : UnityEvent<ChatMessage>
	{
	}
	public string myName = string.Empty;
	public int mySeat;
	public Action ReceviceCallBack;
	public Action TalkCallBack;
	public bool useLocalTime = true;
	/// <summary>
	/// Push trims the history to this many of the newest messages.
	/// </summary>
	public int storeMax = 50;
	public ChatEvent chatHandler = new ChatEvent();
	public List<ChatMessage> messages = new List<ChatMessage>();
	public static ChatSocket Instance
	{
		get
		{
			return GlobalSocket.Chat;
		}
	}
	void Start()
	{
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		this.myName = playerData.PlayerName;
	}
	internal void OnLobbyChat(SocketIOEvent e)
	{
		// When the payload has a "success" key, the message sits under response.test if present,
		// otherwise under response. Without that key, the event data itself is the message.
		JSONObject responseJson = e.data["success"] != null 
			? (e.data["response"]["test"] ?? e.data["response"]) 
				: e.data;
		this.Recevice(responseJson);
	}
	internal void Recevice(JSONObject json)
	{
		string who = json.GetString("who");
		if (!who.Equals (this.myName))
		{
			// Any failure, such as a time that is not a number, is swallowed. The message is then
			// neither stored nor announced.
			try {
				long unixtime = long.Parse (json.GetString ("time"));
				DateTime datetime = Utility.UnixtimeToDateTime(unixtime , true);
				if (this.useLocalTime)
				{
					datetime = datetime.ToLocalTime();
				}
				ChatMessage msg = new ChatMessage (){
					who = who,
					seat = json.GetInt("seat", 0),
					time = datetime,
					message = json.GetString("message"),
					leaderPetId = json.GetString("leaderPet"),
				};
				this.Push (msg);
				this.chatHandler.Invoke (msg);
				if (this.ReceviceCallBack != null)
				{
					this.ReceviceCallBack ();
				}
			} catch {}
		}
	}
	/// <summary>
	/// The list is re-sorted after each add, so messages arriving out of order still end up
	/// oldest-first. Trimming then removes the oldest. For example, 51 messages with storeMax 50
	/// cause RemoveRange(0, 1).
	/// </summary>
	void Push(ChatMessage msg)
	{
		this.messages.Add(msg);
		this.messages.Sort((x, y) =>
		{
			return x.time.CompareTo(y.time);
		});
		if (this.messages.Count > this.storeMax)
		{
			this.messages.RemoveRange(0, this.messages.Count - this.storeMax);
		}
	}
	public void Clear()
	{
		this.messages.Clear ();
	}
	public static void Talk(string message, bool inBattle, string leaderPetID = "")
	{
		if (!string.IsNullOrEmpty(message))
		{
			JSONNode packet = JSON.Parse ("{}");
			if (inBattle)
			{
				packet ["key"] = "chat";
				// The ?? fallback applies only if myName is null. Its default of string.Empty
				// passes through unchanged.
				packet ["who"] = Instance.myName ?? MainGameController.RunningGame.playerInfo.PlayerName;
				packet ["seat"] = Instance.mySeat.ToString ();
				packet ["time"] = Utility.CurrentUnixTime(false, true).ToString();
				packet ["message"] = message;
			} else
			{
				packet ["message"] = message;
				packet ["leaderPet"] = leaderPetID;
			}
			if (inBattle)
			{
				GlobalSocket.Boardcast (packet);
			} else
			{
				GlobalSocket.Instance.Emit("lobby_room_chat", packet);
			}
			// The player's own message is stored here with a time taken from GetServerNow. Copies
			// received back under the same name are dropped by Recevice.
			ChatMessage msg = new ChatMessage (){
				who = Instance.myName,
				seat = Instance.mySeat,
				time = Utility.GetServerNow(!Instance.useLocalTime),
				message = message,
			};
			Instance.Push(msg);
			Instance.chatHandler.Invoke(msg);
			if (Instance.TalkCallBack != null)
			{
				Instance.TalkCallBack();
			}
		}
	}

	/// <summary>
	/// When count is at least the list size, this returns the live list itself. Otherwise it
	/// returns a new list holding the last count messages.
	/// </summary>
	public static List<ChatMessage> Get(int count = int.MaxValue)
	{
		List<ChatMessage> list = Instance.messages;
		if (count >= list.Count)
		{
			return list;
		} else
		{
			return list.GetRange(list.Count - count, count);
		}
	}

	/// <summary>
	/// The list is walked newest to oldest, so matches come back newest first.
	/// </summary>
	public static List<ChatMessage> Find(string who, int count = int.MaxValue)
	{
		List<ChatMessage> list = Instance.messages;
		List<ChatMessage> msgs = new List<ChatMessage> ();
		for (int i = list.Count - 1; i >= 0; i --)
		{
			if (list[i].who.Equals(who))
			{
				msgs.Add(list[i]);
			}
		}
		return msgs;
	}
	[ContextMenu("Test")]
	public void TestMessage()
	{
		ChatSocket.Talk ("Hello world", false, string.Empty);
	}
}
