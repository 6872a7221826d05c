/*
 * A clickable template cell that keeps the text it stands for and reports clicks to the callback
 * given by setTemplateID or SetEmoji. A listener reads Text inside that callback. Preset cells
 * also show the text in their label, while emoji cells show only a sprite.
 */
using UnityEngine;
using System.Collections;

public class ChatTemplateDisplayButton : MonoBehaviour {

	public delegate void ClickedDelegate(ChatTemplateDisplayButton sender);
	protected ClickedDelegate OnClicked;

	public string Text
	{
		get{
			return text;
		}
	}

	[SerializeField]
	private UILabel lb_text;

	private int tenplateID;
	public int TenplateID{
		get{
			return tenplateID;
		}
	}

	public UISprite emoji;
	public string text;

	/// <summary>
	/// Loads the text through ChatSystemConfig, so a user-edited template shows instead of the
	/// default.
	/// </summary>
	public void setTemplateID(int tenplateID, ClickedDelegate callBack ,ChatTemplateDisplayController.TemplateMode mode = ChatTemplateDisplayController.TemplateMode.PresetMsg)
	{
		this.tenplateID = tenplateID;
		text = ChatSystemConfig.loadTemplateString(tenplateID, mode);
		lb_text.text = text;
		OnClicked = callBack;
	}

	public void SetEmoji(string emojiName, ClickedDelegate callBack)
	{
		// lb_text and tenplateID are left untouched here, so an emoji cell shows only its sprite
		// but still sends the converted text.
		text = UIEmojiLabel.SpriteNameToEmoji(emojiName);
		emoji.spriteName = emojiName;
		OnClicked = callBack;
	}

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The press animation runs even without a callback; with no callback, the blocked sound plays
	/// and nothing is sent.
	/// </summary>
	public void onClicked()
	{
		StartCoroutine (clickAnimation ());

		if(OnClicked != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			OnClicked(this);
		}
		else{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		}
	}

	/// <summary>
	/// Shrinks to 0.9, overshoots to 1.1, then settles at 1 over about 0.17 s. Each wait matches
	/// the previous tween's duration, so a step starts only after the last one ends.
	/// </summary>
	IEnumerator clickAnimation(){
		
		CommonMethod.scaleTo(this.gameObject, new Vector3(0.9f, 0.9f, 0.9f), 0.1f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
		yield return new WaitForSeconds(0.1f);
		CommonMethod.scaleTo(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.05f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
		yield return new WaitForSeconds(0.05f);
		CommonMethod.scaleTo(this.gameObject, new Vector3(1f, 1f, 1f), 0.02f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
	}

}
