/*
 * Plain data for one story step: the speaking character with its ID, screen position, expression
 * and image path, plus the message, a click-to-advance flag and background image and music paths.
 */
using UnityEngine;

public class StoryCharacter
{
	public int story_character_id = 0;
	public CharacterPos story_character_position;
	public string name = null;
	public string expression = null;
	public string img_path = null;
	
	public override string ToString ()
	{
		return "story_character_id: " + story_character_id + "\n" 
			+ ", name: " + name + "\n" 
			+ ", expression: " + expression + "\n" 
			+ ", img_path: " + img_path; 
	}
}

public class StoryNode
{
	public StoryCharacter story_character						= null;
	public string message 									= null;
	public bool is_click_to_next_step 							= false;
	public string bgImagePath								= null;
	public string bgMusicPath								= null;
	
	public int nodeID;
	
	public StoryNode() 
	{
		// The constructor always creates a character, so a new node can be read through
		// node.story_character at once.
		story_character = new StoryCharacter();
		
		// nodeID starts at -1 rather than at 0.
		nodeID = -1;
	}

	public string ToString ()
	{
		return "story_character: [" + story_character.ToString() + "]\n" 
			+ ", message: " + message + "\n" 
			+ ", is_click_to_next_step: " + is_click_to_next_step.ToString() + "\n" 
			+ ", bgImagePath: " + bgImagePath + "\n" 
			+ ", bgMusicPath: " + bgMusicPath; 
	}
}
