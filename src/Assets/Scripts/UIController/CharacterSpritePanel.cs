/*
 * Shows one character slot (left, center or right) with two NGUI textures that swap roles. Setting
 * Node picks one of two changes. A full character change loads the image and runs the
 * changeCharacter coroutine to slide or fade the new sprite in. An expression change only replaces
 * the texture in place. IsActive moves, scales and tints the whole panel into a talking or idle
 * pose, but skips this while isChangingCharacter is set. characterChanged clears that flag and
 * applies the pose again. quitStory animates the slot away and fades it out, after which quited
 * resets it and sets isReady back to true.
 */
using UnityEngine;
using System.Collections;

public class CharacterSpritePanel : MonoBehaviour
{
	private const string _ImagePathRoot = "Textures/Pages UI/Story/";
	public CharacterPos position = CharacterPos.left;
	/// <summary>
	/// Captured in Start; the talking and idle offsets and reset are all measured from this
	/// position.
	/// </summary>
	public Vector3 originPos = new Vector3();
	public UITexture characterSprite;
	public UITexture tempCharacterSprite;
	protected StoryNode node;
	/// <summary>
	/// While true, IsActive stores its value but does not animate.
	/// </summary>
	private bool isChangingCharacter = false;
	protected bool isActive;
	/// <summary>
	/// Cleared by quitStory and set again by quited; CharacterController.isReady reads it.
	/// </summary>
	public bool isReady = true;

	
	public StoryNode Node
	{
		get{return node;}
		set
		{
			if(node != null){
				// Characters are compared by ID: a different ID gets the full animated change, and
				// the same ID with a different expression gets an instant texture swap. The same
				// ID and expression changes only the stored node.
				if(node.story_character.story_character_id != value.story_character.story_character_id){
					Utility.Trace("[" + node.story_character.story_character_position + "] Change Character");
					Texture2D _imgTex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
					StartCoroutine(changeCharacter(_imgTex));
				}else if(node.story_character.expression.Equals(value.story_character.expression) == false){
					Utility.Trace("[" + node.story_character.story_character_position + "] Change Expression");
					Texture2D _imgTex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
					changeExpression(_imgTex);
				}
			}else{
				Utility.Trace("imagePath: " + value.story_character.img_path);
				Texture2D _imgTex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
				StartCoroutine(changeCharacter(_imgTex));
			}
			// node is replaced only after the comparisons above, because they need the previous
			// node.
			node = value;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		originPos = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	protected IEnumerator changeCharacter(Texture2D targetSprite)
	{
		if(targetSprite != null){
			
			Utility.Trace("[tempCharacterSprite] Current Obj Name:" + tempCharacterSprite.name);
			Utility.Trace("[CharacterSprite] Current Obj Name:" + characterSprite.name);
			isChangingCharacter = true;
			tempCharacterSprite.depth = characterSprite.depth - 1;
			
			tempCharacterSprite.alpha = 0;
			tempCharacterSprite.transform.localScale = new Vector3(1,1,1);
			float originWidth = targetSprite.width;
			float originHeight = targetSprite.height;
			float maxWidth = GetComponent<UIPanel>().width;
			float maxHeight = GetComponent<UIPanel>().height;
			// Unlike the background, the box starts from the sprite's current size and the ratio
			// test is reversed, so the image fits inside that box. Example: a 400x800 sprite, a
			// 1024x768 panel and a 600x1000 image (1.33 > 0.6) keep the height and give a width of
			// 800*0.6 = 480.
			float targetWidth = tempCharacterSprite.width;
			float targetHeight = tempCharacterSprite.height;
			if(maxWidth/maxHeight > originWidth/originHeight)
			{
				targetWidth = targetHeight * originWidth / originHeight;
			}
			else
			{
				targetHeight = targetWidth * originHeight / originWidth;
			}
			Utility.Trace("[CharacterSpritePanel.changeCharacter()] originWidth:" + originWidth + ", originHeight:" + originHeight + ", targetWidth:" + targetWidth + ", targetHeight:" + targetHeight);
			
			tempCharacterSprite.width = (int)targetWidth;
			tempCharacterSprite.height = (int)targetHeight;
			tempCharacterSprite.mainTexture = targetSprite;
			UIPanel _myPanel = GetComponent<UIPanel>();
			Vector3 pos = tempCharacterSprite.transform.localPosition;
			Vector3 _originPos = characterSprite.transform.localPosition;
			
			// Side slots slide the new sprite in from offstage to a fixed x of 234 or -234, while
			// the old sprite slides out to where the new one started. The center slot cross-fades
			// instead.
			if(position == CharacterPos.right)
			{
				_originPos.x = 234f;
				pos.x = tempCharacterSprite.width + _originPos.x;
				tempCharacterSprite.transform.localPosition = pos;
				tempCharacterSprite.alpha = 1f;
				moveTo(tempCharacterSprite.gameObject, _originPos, 0.3f);
				moveTo(characterSprite.gameObject, pos, 0.25f);
			}else if(position == CharacterPos.left)
			{
				_originPos.x = -234f;
				pos.x = _originPos.x - tempCharacterSprite.width;
				tempCharacterSprite.transform.localPosition = pos;
				tempCharacterSprite.alpha = 1f;
				moveTo(tempCharacterSprite.gameObject, _originPos, 0.3f);
				moveTo(characterSprite.gameObject, pos, 0.25f);
			}else if(position == CharacterPos.center)
			{
				fadeInOut(characterSprite.gameObject, 0f, 0.3f);
				fadeInOut(tempCharacterSprite.gameObject, 1f, 0.25f);
			}
			// The 0.32 s wait outlasts the 0.3 s slide or fade, so the swap happens once both
			// animations are done.
			yield return new WaitForSeconds(0.32f);
			characterChanged();
		}
	}
	
	
	protected void changeExpression(Texture2D targetSprite)
	{
		if(targetSprite != null){
			// The expression swap is instant and leaves the temp sprite and isChangingCharacter
			// untouched.
			characterSprite.mainTexture = targetSprite;
		}
	}
	
	protected void characterChanged()
	{
		isChangingCharacter = false;
		UITexture _temp = characterSprite;
		characterSprite = tempCharacterSprite;
		tempCharacterSprite = _temp;
		
		Utility.Trace("[characterChanged] ------------------------------------------------------------------------");
		Utility.Trace("[tempCharacterSprite] Current Obj Name:" + tempCharacterSprite.name);
		Utility.Trace("[CharacterSprite] Current Obj Name:" + characterSprite.name);
		
		// The now hidden sprite is moved onto the visible one and made transparent, ready to serve
		// as the next temp sprite.
		tempCharacterSprite.transform.localPosition = characterSprite.transform.localPosition;
		tempCharacterSprite.alpha = 0f;
		characterSprite.depth = 3;
		tempCharacterSprite.depth = 2;
		// Setting IsActive after the flag is cleared applies the talking pose that was skipped
		// during the change.
		IsActive = true;
	}
	
	protected void fadeInOut(GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null)
	{
		TweenAlpha _TweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
		EventDelegate.Set(_TweenAlpha.onFinished, endEvent);
	}
	
	protected void tintTo(GameObject gameObject, Color color, float duration, EventDelegate.Callback endEvent = null)
	{
		TweenColor _TweenColor = TweenColor.Begin(gameObject, duration, color);
		EventDelegate.Set(_TweenColor.onFinished, endEvent);
	}
	protected void moveTo(GameObject gameObject, Vector3 pos, float duration, EventDelegate.Callback endEvent = null)
	{
		TweenPosition _TweenPos = TweenPosition.Begin(gameObject, duration, pos);
		EventDelegate.Set(_TweenPos.onFinished, endEvent);
	}
	
	protected void scaleTo(GameObject gameObject, Vector3 scale, float duration, EventDelegate.Callback endEvent = null)
	{
		TweenScale _TweenScale = TweenScale.Begin(gameObject, duration, scale);
		EventDelegate.Set(_TweenScale.onFinished, endEvent);
	}
	
	public void reset()
	{
		// Tweens are destroyed, and the zero-duration move and tints apply at once. The slot
		// returns to originPos at full scale and white tint, with the main sprite visible and the
		// temp sprite hidden. Clearing node makes the next Node assignment a full character
		// change.
		PauseAllTweens(characterSprite.gameObject);
		PauseAllTweens(tempCharacterSprite.gameObject);
		PauseAllTweens(this.gameObject);
		
		moveTo(this.gameObject, originPos, 0f);
		this.transform.localScale = new Vector3(1f,1f,1f);
		this.transform.localScale = new Vector3(1f,1f,1f);
		characterSprite.transform.localScale = new Vector3(1f,1f,1f);
		tempCharacterSprite.transform.localScale = new Vector3(1f,1f,1f);
		
		characterSprite.mainTexture = null;
		tempCharacterSprite.mainTexture = null;
		tempCharacterSprite.alpha = 0;
		characterSprite.alpha = 1f;
		isActive = true;
		tintTo(characterSprite.gameObject, new Color(1, 1, 1, 1), 0f);
		tintTo(tempCharacterSprite.gameObject, new Color(1, 1, 1, 0), 0f);
		node = null;
	}
	
	protected void PauseAllTweens(GameObject targetGameOBJ){
		if(targetGameOBJ != null){
			UITweener[] tweens = targetGameOBJ.GetComponents<UITweener>();
			foreach (UITweener t in tweens)
			{
				t.enabled = false;
				GameObject.Destroy(t);
			}
		}
	}
	
	public bool IsActive
	{
		get{return isActive;}
		set
		{
			isActive = value;
			if(!isChangingCharacter)
				talkingAction(isActive);
		}
	}
	/// <summary>
	/// Talking pulls a side slot 75 toward the center at scale 1, and idle pushes it 60 outward at
	/// scale 0.9. Example: a left slot with originPos.x -300 moves to -225 when talking and to -360
	/// when idle. The center slot only scales. Idle also tints the sprite half grey.
	/// </summary>
	protected void talkingAction(bool isTalking)
	{
		UIPanel _panel = GetComponent<UIPanel>();
		Vector3 pos = new Vector3(_panel.transform.localPosition.x, _panel.transform.localPosition.y, _panel.transform.localPosition.z);
		if(position == CharacterPos.left)
		{
			float scale = isTalking ? 1f : 0.9f;
			pos.x = (isTalking ? originPos.x + 75f : originPos.x - 60f);
			moveTo(this.gameObject, pos, 0.5f);
			scaleTo(this.gameObject, new Vector3(scale,scale,1f), 0.5f);
		}else if(position == CharacterPos.right)
		{
			float scale = isTalking ? 1f : 0.9f;
			pos.x = (isTalking ? originPos.x - 75f : originPos.x + 60f);
			moveTo(this.gameObject, pos, 0.5f);
			scaleTo(this.gameObject, new Vector3(scale,scale,1f), 0.5f);
		}else if(position == CharacterPos.center)
		{
			float scale = isTalking ? 1f : 0.9f;
			Vector3 _scale = new Vector3(scale,scale,scale);
			scaleTo(this.gameObject, _scale, 0.5f);
		}
		tintTo(characterSprite.gameObject, isTalking ? new Color(1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f), 0.3f);
	}
	
	public void quitStory()
	{
		UIPanel _panel = GetComponent<UIPanel>();
		Vector3 pos = new Vector3(_panel.transform.localPosition.x, _panel.transform.localPosition.y, _panel.transform.localPosition.z);
		if(position == CharacterPos.left)
		{
			// Side slots slide outward by a quarter of the panel width from where they are now;
			// the center slot grows to 1.1 instead.
			pos.x -= _panel.width/4f;
			moveTo(this.gameObject, pos, 0.5f);
		}else if(position == CharacterPos.right)
		{
			pos.x += _panel.width/4f;
			moveTo(this.gameObject, pos, 0.5f);
		}else if(position == CharacterPos.center)
		{
			Vector3 _scale = new Vector3(1.1f,1.1f,1f);
			scaleTo(this.gameObject, _scale, 0.5f);
		}
		isReady = false;
		// quited runs when this 0.55 s fade-out finishes.
		fadeInOut(this.gameObject, 0f, 0.55f, this.quited);
	}
	
	protected void quited()
	{
		reset();
		// Alpha returns to 1 at once, so the next character assigned to this slot can be seen.
		fadeInOut(this.gameObject, 1f, 0f);
		isReady = true;
	}
}
