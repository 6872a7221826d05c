/*
 * Holds one season reward tier built from a JSON node: a title from "name", an integer range from
 * "from" and "to", a caller-supplied position, and one RewardData for each element of the "reward"
 * array.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;

public class DataSeasonReward
{
	private List<RewardData> m_RewardDataList;

	private int m_Position;
	private string m_Title;
	private int m_From;
	private int m_To;

	public DataSeasonReward (JSONNode node, int position)
	{
		// With a null node every field keeps its default, so RewardDataList stays null rather than
		// empty.
		if (node != null) {
			Position = position;
			Title = node ["name"];
			From = node ["from"].AsInt;
			To = node ["to"].AsInt;
				
			m_RewardDataList = new List<RewardData> ();		
			foreach (JSONNode n in node["reward"].AsArray) {
				RewardData rData = new RewardData (n);
				m_RewardDataList.Add (rData);
			}
		}
	}

	public int Position
	{
		get {
			return m_Position;
		}
		set {
			m_Position = value;
		}
	}

	public List<RewardData> RewardDataList
	{
		get {
			return m_RewardDataList;
		}
	}

	public string Title
	{
		get {
			return m_Title;
		}
		set {
			m_Title = value;
		}
	}

	public int From
	{
		get {
			return m_From;
		}
		set {
			m_From = value;
		}
	}
	
	public int To
	{
		get {
			return m_To;
		}
		set {
			m_To = value;
		}
	}
}
