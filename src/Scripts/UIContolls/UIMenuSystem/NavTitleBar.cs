/*
 * Title bar tween that slides from above the top-center anchor to one of two resting heights and
 * controls its optional buttons. SetDock picks the resting point, Visible reapplies it before
 * tweening, and MoveIn and MoveOut switch button objects on from their shouldShow flags or off
 * after the slide. Click handlers forward to each button's UnityEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Events;
public class NavTitleBar : NavTween
{
	public bool isOnScreenTop;
	public UIWidget widget;
	public UILabel title;

	public TitleButton leftBtn;
	public TitleButton rightBtn;
	public TitleButton confirmBtn;
	public TitleButton sortBtn;

	public TitleButton searchBtn;
	public TitleButton instructionBtn;

	public SortFilterMenuButton sortFilter;

	/// <summary>
	/// Pairs a button with its label, click event and a shouldShow flag that MoveIn and NavBar
	/// apply when the bar appears.
	/// </summary>
	[Serializable]
	public class TitleButton
	{
		public bool shouldShow;
		public UIButton button;
		public UILabel btnLabel;
		public UnityEvent onClick;

        public void SetActive(bool active)
        {
            button.gameObject.SetActive(active);
        }
	}

	public override void Visible(bool show, bool withTween = true)
	{
		SetDock(isOnScreenTop);
		base.Visible(show, withTween);
	}

	/// <summary>
	/// The hidden point is 100 units above the anchor in both cases; the shown point is 40 below
	/// when docked to the screen top and 136 below otherwise, leaving room for the top bar.
	/// </summary>
	public void SetDock(bool onTop = false)
	{
		Transform topCenter = MainSceneController.Instance.ScreenAnchor.TopCenter.transform;
		isOnScreenTop = onTop;
		if (isOnScreenTop)
		{
			posA = topCenter.TransformPoint(topCenter.localPosition + new Vector3(0, 100f, 0));
			posB = topCenter.TransformPoint(topCenter.localPosition + new Vector3(0, -40f, 0));
		}
		else
		{
			posA = topCenter.TransformPoint(topCenter.localPosition + new Vector3(0, 100f, 0));
			posB = topCenter.TransformPoint(topCenter.localPosition + new Vector3(0, -136f, 0));
		}
	}

	public override IEnumerator MoveIn()
	{
		// Buttons are set from their flags only when InLerp returns exactly 0; instructionBtn is
		// not reactivated here.
		if (InLerp().CompareTo(0f) == 0)
		{
			leftBtn.button.gameObject.SetActive(leftBtn.shouldShow);
			rightBtn.button.gameObject.SetActive(rightBtn.shouldShow);
			confirmBtn.button.gameObject.SetActive(confirmBtn.shouldShow);
            sortBtn.button.gameObject.SetActive(sortBtn.shouldShow);
			searchBtn.button.gameObject.SetActive(searchBtn.shouldShow);
		}
		yield return StartCoroutine(base.MoveIn());
	}

	public override IEnumerator MoveOut()
	{
		yield return StartCoroutine(base.MoveOut());
		leftBtn.button.gameObject.SetActive(false);
		rightBtn.button.gameObject.SetActive(false);
		confirmBtn.button.gameObject.SetActive(false);
		sortBtn.button.gameObject.SetActive(false);
		searchBtn.button.gameObject.SetActive(false);
		instructionBtn.SetActive(false);
	}

	public void SetTitle(string title)
	{
		this.title.text = title;
	}

	public IEnumerator playSortFilter(string text , bool rewind = false)
	{
		sortFilter.lb_text.text = text;
		yield return null;
	}

	public void OnClick_LeftBtn()
	{
		leftBtn.onClick.Invoke();
	}

	public void OnClick_RightBtn()
	{
		rightBtn.onClick.Invoke();
	}

	public void OnClick_ConfirmBtn()
	{
		confirmBtn.onClick.Invoke();
	}
	public void OnClick_SearchBtn()
	{
		searchBtn.onClick.Invoke();
	}
    public void OnClick_InstructionBtn()
    {
        instructionBtn.onClick.Invoke();
    }
}
