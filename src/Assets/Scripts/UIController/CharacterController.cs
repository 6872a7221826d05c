/*
 * Routes each story node to the left, center or right character panel according to the character's
 * position. It marks that panel active and gives its UIPanel a depth above the other two panels,
 * which become inactive. A center speaker sends both side panels away through quitStory, while a
 * side speaker sends away only the center panel. isReady is false while any of the three panels
 * has a quitStory fade still running. resetController returns all three panels to their empty
 * state.
 */
using UnityEngine;

public class CharacterController : MonoBehaviour
{
	
	public CharacterSpritePanel leftCharacterPanel;
	public CharacterSpritePanel rightCharacterPanel;
	public CharacterSpritePanel centerCharacterPanel;
	private int _characterActiveDepth = 3;
	private int _characterInactiveDepth = 2;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		leftCharacterPanel.transform.localScale = centerCharacterPanel.transform.localScale = rightCharacterPanel.transform.localScale = Vector3.one;
	}
	
	public void ImportStoryNode(StoryNode node)
	{
		CharacterSpritePanel _panel = null;
		// Node is set before IsActive so the panel can start a character change first. IsActive
		// then applies the talking pose, unless that change is still running. A position outside
		// the three cases leaves every panel untouched.
		switch(node.story_character.story_character_position)
		{
			case CharacterPos.left:
				_panel = leftCharacterPanel;
				_panel.Node = node;
				leftCharacterPanel.IsActive = true;
				rightCharacterPanel.IsActive = centerCharacterPanel.IsActive = false;
				leftCharacterPanel.GetComponent<UIPanel>().depth = _characterActiveDepth;
				// Depth 3 against 2 draws the speaking panel over the others.
				rightCharacterPanel.GetComponent<UIPanel>().depth = centerCharacterPanel.GetComponent<UIPanel>().depth = _characterInactiveDepth;
				centerCharacterPanel.quitStory();
			break;
			
			case CharacterPos.center:
				_panel = centerCharacterPanel;
				_panel.Node = node;
				centerCharacterPanel.IsActive = true;
				rightCharacterPanel.IsActive = leftCharacterPanel.IsActive = false;
				centerCharacterPanel.GetComponent<UIPanel>().depth = _characterActiveDepth;
				rightCharacterPanel.GetComponent<UIPanel>().depth = leftCharacterPanel.GetComponent<UIPanel>().depth = _characterInactiveDepth;
				leftCharacterPanel.quitStory();
				rightCharacterPanel.quitStory();
			break;
			
			case CharacterPos.right:
				_panel = rightCharacterPanel;
				_panel.Node = node;
				rightCharacterPanel.IsActive = true;
				leftCharacterPanel.IsActive = centerCharacterPanel.IsActive = false;
				rightCharacterPanel.GetComponent<UIPanel>().depth = _characterActiveDepth;
				centerCharacterPanel.GetComponent<UIPanel>().depth = leftCharacterPanel.GetComponent<UIPanel>().depth = _characterInactiveDepth;
				centerCharacterPanel.quitStory();
			break;
			
			default:
			break;
		}		
	}
	
	public void resetController()
	{
		leftCharacterPanel.reset();
		rightCharacterPanel.reset();
		centerCharacterPanel.reset();
		
		PauseAllTweens(this.gameObject);
	}
	
	protected void PauseAllTweens(GameObject targetGameOBJ){
	}
	
	/// <summary>
	/// Each panel clears its isReady in quitStory and sets it again when the quit fade ends.
	/// </summary>
	public bool isReady
	{
		get
		{
			if(!leftCharacterPanel.isReady)		return false;
			if(!rightCharacterPanel.isReady)	return false;
			if(!centerCharacterPanel.isReady)	return false;
			return true;
		}
	}
	
}
