using UnityEngine;

// One action button of the friend detail page: its text, its kind, and what a tap does.
public class FdDetailAction : MonoBehaviour
{
	public enum FdActionType { Normal, Close, Request, GuildRequest, GuildReject, Desctruction }

	public delegate void OnClickedDelegate(FdDetailAction sender);
	public OnClickedDelegate OnClicked;
	public UILabel TextLabel;
	public FdActionType ActionType;

	void OnClick()
	{
		if (OnClicked != null) OnClicked(this);
	}
}
