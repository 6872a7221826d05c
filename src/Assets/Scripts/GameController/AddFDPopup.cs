/*
 * Shows a popup asking whether to send a friend request to a player: importPlayerData stores the
 * data and confirm callback and fills the title, prompt and leader pet icon, and OnConfirm plays a
 * sound, passes the stored data to the callback, then closes.
 */
using UnityEngine;
using GameEngine_Pet;
using SimpleJSON;

public class AddFDPopup : PopupPageContainer
{
	[SerializeField] PetIconController_v2	petIcon;
	[SerializeField] UILabel		message;

	public delegate void ConfirmDelegate(TeamateData data);
	ConfirmDelegate					callBack;
	PopupPageContainer.OnCloseDelegate  cancelCallBack;

	TeamateData data;

	public void OnConfirm()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (callBack != null)
		{
			callBack(data);
		}
		OnClose();
	}

	public  void importPlayerData(TeamateData data, ConfirmDelegate callBack, PopupPageContainer.OnCloseDelegate cancelCallBack = null)
	{
		this.callBack = callBack;
		if (cancelCallBack != null) {
			// Added with += rather than assigned, so handlers already on the inherited close
			// delegate are kept.
			this.onCloseDelegate += cancelCallBack;
		}

		this.data = data;
		this.TitleLabel.text = Localization.Get ("addFrdRequest");
		this.message.text = "是否對 \"" + data.PlayerName + "\" 發送交友申請?";
		this.petIcon.setupIcon(data.LeaderPetData, PetIconController_v2.Mode.Normal, false, true);
	}
}
