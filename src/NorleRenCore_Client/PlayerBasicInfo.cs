/*
 * Holds a player's ID and display name, filled from the user_id and display_name fields of a JSON
 * node. The UserID setter only assigns while the ID is null or empty. SetBasicInfo writes the
 * field directly, without that check.
 */
using System;
using SimpleJSON;

public class PlayerBasicInfo
{
	protected string userID;
	
	public string PlayerName;
	
	public DateTime lastFdRequestTime;
	
	public PlayerBasicInfo(JSONNode dataNode = null)
	{
		SetBasicInfo(dataNode);
	}
	
	public string UserID {
		get {
			return this.userID;
		}
		set {
			if ((this.userID == null) || (this.userID.Equals(string.Empty))) {
				this.userID = value;
			} else {
				Utility.Trace("[Warning]");
			}
		}
	}
	
	public void SetBasicInfo(JSONNode dataNode)
	{
		if (dataNode != null)
		{
			userID = dataNode["user_id"].Value;
			PlayerName = dataNode["display_name"].Value;
		}
	}
}
