/*
 * Shows left and right paging arrows with a ping-pong scale tween and reports clicks through one
 * delegate, passing true for left. Start creates the tweens and hides both arrows. TotalPages then
 * shows both arrows when there are two or more pages, and CurrentPage hides the arrow at either
 * end. The tweens exist only after Start, so these setters depend on it having run.
 */
using UnityEngine;

public class ArrowController : MonoBehaviour {

	public delegate void ArrowClickDelegate(bool left);
	public ArrowClickDelegate OnArrowClickedDelegate;

	[SerializeField] protected UIButton m_BtnLeft;
	[SerializeField] protected UIButton m_BtnRight;

	private TweenScale _tweenLeftBtn;
	private TweenScale _tweenRightBtn;
	private int _totalPages = 0;

	// Use this for initialization
	void Start () {
		_tweenLeftBtn = CommonMethod.scaleTo (m_BtnLeft.gameObject, EAnimation.ARROW_CONTROLLER_ARROW_SCALE, EAnimation.ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION, 0, UITweener.Style.PingPong, UITweener.Method.EaseOut, null);
		_tweenRightBtn = CommonMethod.scaleTo (m_BtnRight.gameObject, EAnimation.ARROW_CONTROLLER_ARROW_SCALE, EAnimation.ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION, 0, UITweener.Style.PingPong, UITweener.Method.EaseOut, null);

		activateLeftBtn (false);
		activateRightBtn (false);
	}

	private void activateBtn(UIButton btn, bool activate)
	{
		btn.gameObject.SetActive (activate);
	}

	private void activateLeftBtn(bool activate)
	{
		activateBtn (m_BtnLeft, activate);
		_tweenLeftBtn.enabled = activate;
	}

	private void activateRightBtn(bool activate)
	{
		activateBtn (m_BtnRight, activate);
		_tweenRightBtn.enabled = activate;
	}

	public int TotalPages{
		get { return _totalPages;}
		set{ 
			_totalPages = value;
			// A total of 0 or 1 hides both arrows.
			if(_totalPages < 2) {
				activateLeftBtn (false);
				activateRightBtn (false);
			}
			else	{
				activateLeftBtn (true);
				activateRightBtn (true);
			}
		}
	}

	public int CurrentPage{
		set{ 
			// Pages are numbered from 1. With 5 pages, page 1 shows only the right arrow, page 5
			// only the left, and page 3 both.
			if(_totalPages > 1) {
				if(value == 1) {
					activateLeftBtn (false);
					activateRightBtn (true);
				}
				else {
					if(value == _totalPages) {
						activateLeftBtn (true);
						activateRightBtn (false);
					}
					else	{
						activateLeftBtn (true);
						activateRightBtn (true);
					}
				}
			}
		}
	}

	public void OnArrowClicked(GameObject sender){
		if (OnArrowClickedDelegate != null) {
			// Left is true only when the sender is named exactly "LeftArrow"; any other sender
			// counts as right.
			OnArrowClickedDelegate (sender.name.Equals("LeftArrow"));
		}
	}

	public void OnClick_Left() {
		if (OnArrowClickedDelegate != null) {
			OnArrowClickedDelegate (true);
		}
	}

	public void OnClick_Right() {
		if (OnArrowClickedDelegate != null) {
			OnArrowClickedDelegate (false);
		}
	}
}
