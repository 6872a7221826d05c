/*
 * Popup with a text input. Awake localizes the buttons, raises the render order and applies the
 * default character limit. Start fills in DefaultText, so DefaultText must be set before Start
 * runs. Confirm passes the input text to OnTextUpdated, plays a sound and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextEditorPopup : PopupPageContainer
{
	public delegate void OnTextUpdatedDelegate(string text);
	public OnTextUpdatedDelegate OnTextUpdated;

	[SerializeField]
	private UILabel _closeLabel;
	[SerializeField]
	private UILabel _confirmLabel;
	[SerializeField]
	private UIInput _input;
	
	[SerializeField]
	protected int defaultTextLimit = 255;
	
	public string DefaultText = string.Empty;

	public void OnConfirm()
	{
		if(OnTextUpdated != null)
		{
			OnTextUpdated(_input.value);
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		OnClose();
	}
	
	public void resetInputCharacterLimit(int textLimited)
	{
		_input.characterLimit = textLimited;
	}
	
	/// <summary>
	/// new hides the base methods, so base.Awake and base.Start are called explicitly.
	/// </summary>
	protected new void Awake()
	{
		base.Awake();
		Utility.AddRenderOrder(gameObject, 1000, true);
		
		_closeLabel.text = Localization.Get("cancel");
		_confirmLabel.text = Localization.Get("confirm");
		resetInputCharacterLimit(defaultTextLimit);
	}
	
	protected new void Start()
	{
		base.Start();
		_input.value = DefaultText;
	}
}
