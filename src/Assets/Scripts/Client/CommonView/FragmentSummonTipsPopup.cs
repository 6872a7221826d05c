/*
 * Fills a popup with a localized confirm label, title and two-part message, then shows a reward
 * icon for one pet at level 1 and plays a level-up sound and scale animation on it. Setup does all
 * of this in one call, and closing runs the base close and then the optional OnPageClose callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class FragmentSummonTipsPopup : PopupPageContainer
{
		public delegate void OnPageCloseDelegate ();

		public OnPageCloseDelegate OnPageClose;

		[SerializeField]
		private SummonResultIcon m_ResultIcon;

		[SerializeField]
		private GameObject m_RewardIconPref;
		[SerializeField]
		private UIGrid m_Grid;
        [SerializeField]
		private GameObject m_BtnBar;
        [SerializeField]
        private GameObject m_TopBar;
        [SerializeField]
        private UILabel m_LabConfirm;

        public UILabel m_Message;

        private bool _playAni = false;

		private void playAnimation ()
		{
			SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingLevelUp);
			StartCoroutine(AnimationManager.PlayLevelUpAnimation(m_ResultIcon.transform, 0.6f, Vector3.zero, 10500));
		}

		protected void Start ()
		{
			base.Start ();
		}

		public override void OnClose ()
		{
			// Base close logic runs first; the callback is optional and skipped when nothing is
			// assigned.
			base.OnClose ();
            if (OnPageClose != null)
			    OnPageClose ();
		}

    /// <summary>
    /// Replays the animation once when _playAni is set, clearing the flag first so later enables
    /// don't repeat it.
    /// </summary>
    protected void OnEnable()
    {
        if (_playAni)
        {
            _playAni = false;
            playAnimation();
        }
    }

    public void Setup()
    {
			m_LabConfirm.text = Localization.Get ("confirm");
			TitleLabel.text = Localization.Get ("GameClearReward");
		// The second part sits on its own line inside an NGUI color tag that ends with [-], so
		// only that part is tinted.
		m_Message.text = Localization.Get ("FragmentSummonTipMsg1") + "\n[4BFF85]" + Localization.Get ("FragmentSummonTipMsg2")+ "[-]";

			m_ResultIcon.gameObject.SetActive (true);
        string petRSID = "1055";
			RewardData petReward = new RewardData ();
			petReward.RewardType = RewardType.Pet;
			petReward.AssetId = petRSID;
			petReward.Value = 1;

			// The icon is configured only when the hard-coded id is in the server pet table; the
			// animation below plays either way.
			if (ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey (petRSID)) {
				GameEngine_Pet.CharacterBaseInfo_v2 petBaseInfo = ServerSettingManager.SharedManager.dict_AllPetBaseInfo [petRSID];
			m_ResultIcon.m_RewardIcon.SetupRewardData (petReward);
			m_ResultIcon.m_RewardIcon.petIcon.lb_level.text = "1";
			m_ResultIcon.m_RewardIcon.petIcon.createStar (1);
			m_ResultIcon.m_RewardIcon.disablePopupTips = true;
			List<UISprite> starList = m_ResultIcon.m_RewardIcon.petIcon.starList;
			// Stars at index 0 to 2 stay visible and any later one is hidden.
			for(int j = 0; j < starList.Count; ++ j)
			{
				starList[j].enabled = (j < 3);
			}
			}
			playAnimation ();

	}

		private void PlayEffect ()
		{
		}
}
