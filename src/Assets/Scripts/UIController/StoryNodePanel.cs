using UnityEngine;
using System.Collections.Generic;

public class StoryNodePanel : MonoBehaviour
{
	public List<StoryNodeGameObject> StoryNodeSpriteList;
	
	// Use this for initialization
	void Start ()
	{
		// Replaces any list assigned in the Inspector, so the list always starts empty at runtime.
		StoryNodeSpriteList = new List<StoryNodeGameObject>();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void createStroyNodeLayout(List<StoryNode> storyNodeList)
	{
		
	}
}
