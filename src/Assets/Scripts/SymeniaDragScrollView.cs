/*
 * Exposes the inherited scrollView field and can stretch targetWidget over the scroll view's
 * object by anchoring it with zero offsets. The stretch is skipped when the view has no panel.
 */
using UnityEngine;

public class SymeniaDragScrollView : UIDragScrollView
{
	public UIWidget targetWidget;

	public UIScrollView TargetScrollView
	{
		get
		{
			return scrollView;
		}
		set
		{
			scrollView = value;
		}
	}

	public void resizeCollisionBox()
	{
		if (TargetScrollView.panel != null)
		{
			targetWidget.SetAnchor(TargetScrollView.gameObject, 0, 0, 0, 0);
		}
	}
}
