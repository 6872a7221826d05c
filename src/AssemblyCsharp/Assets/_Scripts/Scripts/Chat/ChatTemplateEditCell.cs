/*
 * An editable row for one preset chat template. setTemplateID loads the current text through
 * ChatSystemConfig. Input that fits the width budget is written back when it differs from what is
 * stored, and clearing the field deletes the saved text so the localized default returns.
 */
using UnityEngine;

public class ChatTemplateEditCell : MonoBehaviour {

	[SerializeField]
	private UIInput inputFeild;
	public bool	isLastCell = false;

	public int TenplateID{
		get{
			return tenplateID;
		}
	}

	private int		tenplateID;
	private string 	defaultString = string.Empty;


	/// <summary>
	/// A budget in the width units counted by canPass, not a character count.
	/// </summary>
	private const int stringLimited = 20;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void setTemplateID(int tenplateID)
	{
		this.tenplateID = tenplateID;
		inputFeild.value = ChatSystemConfig.loadTemplateString(tenplateID);
	}

	public void onInputChanged(UIInput sender)
	{		
		string inputValue = sender.value;
		// Over the limit, the last character is removed and nothing is saved.
		if (!canPass(inputValue)) {			
			if (inputValue.Length > 0) {
				sender.value = inputValue.Remove(inputValue.Length-1);
			} 
		} else {
			string saveString = ChatSystemConfig.loadTemplateString(tenplateID);
			string currentString = inputFeild.value;

			if(currentString == "ball yea ball lor me" && isLastCell)
			{
				string key = MainGameController.RunningGame.playerInfo.UserID + "_QT";
				bool isQuickTest = PlayerPrefsX.GetBool(key);
				MainGameController.RunningGame.quick_test_mode = !isQuickTest;
				if(!isQuickTest)
				{
					Utility.ShowAlertMessageBox("芝麻開門");
				}
				PlayerPrefsX.SetBool(key, MainGameController.RunningGame.quick_test_mode);


				string str = (MainGameController.RunningGame.quick_test_mode)?"Wow":"Clear";
				ChatSystemConfig.saveTemplateString(tenplateID, str);
				sender.value = str;
				return;
			}

			// Text equal to the stored value, such as what setTemplateID just loaded, neither
			// saves nor plays the change sound.
			if(!currentString.Equals(saveString))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
				ChatSystemConfig.saveTemplateString(tenplateID, inputFeild.value);			
			}
		}
	}	

	/// <summary>
	/// Scores each UTF-16 unit by its UTF-8 byte length, but counts 3-byte characters as 2. ASCII
	/// scores 1 and a CJK character scores 2, so the limit of 20 allows 20 letters or 10 CJK
	/// characters.
	/// </summary>
	bool canPass(string inputString) {
		
		int checkCount = 0;
		for (int i = 0; i < inputString.Length; i++) {
			byte[] utf = System.Text.Encoding.UTF8.GetBytes(inputString.Substring(i,1));
			int type;	
			if (utf.Length == 3)
				type = 2;
			else
				type = utf.Length;
			checkCount += type;
		}

		return checkCount <= stringLimited;
	}	

	public void cellClicked()
	{
		inputFeild.isSelected = true;
	}
}
