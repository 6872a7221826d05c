/*
 * A popup that plays a cancel sound when closed and, on start, sets up a pooled scroll list whose
 * cell-update callback gets each row's LocationCell.
 */
using UnityEngine;

public class ItemLocationPopup : PopupPageContainer
{
	[SerializeField]
	private RewardIconController m_RewardIcon;
	[SerializeField]
	private UILabel m_ItemName;
	[SerializeField]
	private UIScrollModule m_ScrollModule;

	private void LocationCellUpdate(GameObject go, object data)
	{
		LocationCell cell = go.GetComponent<LocationCell>();

	}

	protected void Start()
	{
		base.Start();
		StartCoroutine(m_ScrollModule.initPool(4, LocationCellUpdate, 1, 2));
	}

	public override void OnClose ()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
		base.OnClose ();
	}
	
}
