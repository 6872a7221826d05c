/*
 * Bottom bar tween whose Visible recomputes its shown point at the bottom-center anchor and its
 * hidden point 120 units below before tweening.
 */
using UnityEngine;

	public class NavBottomBar : NavTween
	{
		public UIWidget widget;
		public UIWidget coopHelpMessage;

		public override void Visible(bool show, bool withTween = true)
		{
			Transform bottomCenter = MainSceneController.Instance.ScreenAnchor.BottomCenter.transform;
			posB = bottomCenter.position;
			posA = bottomCenter.TransformPoint(bottomCenter.localPosition + new Vector3(0, -120f, 0));
			base.Visible(show, withTween);
		}
	}
