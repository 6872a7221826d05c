using UnityEngine;

// a menu button of the friend detail popup: its caption and what the page does when it is tapped
public class FdDetailAction : MonoBehaviour
{
	public enum FdActionType { Normal, Close, Request, GuildRequest, GuildReject, Desctruction }

	public UILabel TextLabel;
	public FdActionType ActionType = FdActionType.Normal;
	public System.Action<FdDetailAction> OnClicked;

	void OnClick()
	{
		if (OnClicked != null)
			OnClicked(this);
	}
}
