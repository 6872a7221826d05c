/*
 * Popup for entering a code. It strips the typed text to letters and digits and caps it at
 * inputLength characters. On confirm it hands the result to the caller's callback.
 */
using UnityEngine;
using System.Text.RegularExpressions;


public class PasswordInputPopup : PopupPageContainer {

	public UIInput inputField;
	public UILabel password;
    public UILabel messageLabel;
	
	private int inputLength;
	private System.Action<string> onComfirm;
	private System.Action onClose;
	
	private string final = string.Empty;
	
	public void Setup(System.Action<string> onComfirm, System.Action onClose = null, int inputLength = 4,
         string message = "", UIInput.KeyboardType keyboardType = UIInput.KeyboardType.Default, UIInput.InputType inputType = UIInput.InputType.Standard) {
        
		this.onComfirm = onComfirm;
		this.onClose = onClose;

        this.messageLabel.text = message;
		this.inputLength = inputLength;
		this.inputField.keyboardType = keyboardType;
		this.inputField.inputType = inputType;
	}
	
	public void OnInputPassword () {
		// \W|_ removes everything but letters and digits. With inputLength 4, "ab_c!12345" becomes
		// "abc12345" and then "abc1".
		this.inputField.value = Regex.Replace(this.inputField.value, @"\W|_", "");
		this.final = this.inputField.value;
		if(this.final.Length > this.inputLength)
			this.inputField.value = this.final = this.final.Remove(this.inputLength, this.final.Length - this.inputLength);
	}
	
	public void OnConfirm () {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		if(this.onComfirm != null)
			this.onComfirm(this.final);
		// Calls the base close directly, so onClose is not invoked after a confirm.
		base.OnClose ();
	}
	
	public override void OnClose ()
	{
		base.OnClose ();
		if(this.onClose != null)
			this.onClose();
	}
}
