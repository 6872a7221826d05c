/*
 * Slides a widget vertically between showPosyY and hidePosyY alongside the base show and hide
 * animation; ShowUI and HideUI snap it into place, Move sets the start and end y, and Lerp places
 * it at each step.
 */
using UnityEngine;
using System.Collections;

public class DetailBottomUI : DetailUI 
{
    public UIWidget ui;
	public float showPosyY;
	public float hidePosyY = -500.0f;
	private float ShowAlpha;
	private float HideAlpha;
	public override void ShowUI()
	{
		base.ShowUI();
        this.ui.transform.localPosition = new Vector3(0.0f, this.showPosyY, 0.0f);
	}
	public override void HideUI()
	{
		base.HideUI();
        this.ui.transform.localPosition= new Vector3(0.0f, this.hidePosyY, 0.0f);
	}
	protected override IEnumerator Move(bool forward, float dur = 0.3f, float delay = 0)
	{
        // ShowAlpha holds the start y and HideAlpha the end y; forward runs from the hidden
        // position to the shown one.
        ShowAlpha = forward ? hidePosyY : showPosyY;
        HideAlpha = forward ? showPosyY : hidePosyY;
		return base.Move(forward, dur, delay);
	} 

	protected override void Lerp(bool forward, float t)
	{
		base.Lerp(forward, t);
        // Unclamped, so a t beyond 0..1 overshoots; example: forward with hide -500 and show 0 at
        // t 0.5 gives -250.
        var _posY = Mathf.LerpUnclamped(ShowAlpha, HideAlpha, t);
        this.ui.transform.localPosition = new Vector3(0.0f, _posY, 0.0f);
	}

}
