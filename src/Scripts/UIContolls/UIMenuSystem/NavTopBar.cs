/*
 * Top bar tween showing the player's name, coins, gems, AP, level and progression level, with
 * click handlers that open the profile, the shop or the AP refill dialog unless a story is
 * showing. Refresh rereads playerInfo and detects level changes. Visible rests the bar at the
 * top-center anchor and hides it 150 units above.
 */
using UnityEngine;
using System;

	public class NavTopBar : NavTween
	{
		[Header("Components")]
		public UIWidget widget;
		public UILabel playerName;
		public UILabel coins;
		public UILabel gems;
		public UILabel ap;
		public UILabel rank;

		public UISprite apBar;
		public UISprite expBar;
		public UILabel vip;

		public UIWidget rankWidget;

		public int oldLevel = 0;
		public int oldAP;
		public int oldCurrentAP;
		public int oldFD;

		public bool disableClick = false;

		public override void Visible(bool show, bool withTween = true)
		{
			Transform topCenter = MainSceneController.Instance.ScreenAnchor.TopCenter.transform;
			posB = topCenter.position;
			posA = topCenter.TransformPoint(topCenter.localPosition + new Vector3(0, 150f, 0));
			base.Visible(show, withTween);
		}

		/// <summary>
		/// The first call only records values, because oldLevel starts at 0. Later, a level change
		/// calls ShowLevelUp before the old fields are overwritten, so RankUp receives the previous
		/// level, AP limit, current AP and friend limit.
		/// </summary>
		public void Refresh()
		{
			PlayerData p = MainGameController.RunningGame.playerInfo;

			if (oldLevel != 0
			    && p.Level != oldLevel)
			{
				ShowLevelUp();
			}
			oldLevel = p.Level;
			oldAP = p.APMaxLimit;
			oldCurrentAP = p.APAmount;
			oldFD = p.FriendLimit;

			playerName.text = p.PlayerName;
			coins.text = p.CoinsAmount.ToString("N0");
			gems.text = p.GemsAmount.ToString("N0");
			// Wraps current AP in NGUI color markup ahead of the maximum.
			ap.text = ("[00ff00]" + p.APAmount + "[-]" + "/" + p.APMaxLimit);
			rank.text = p.Level.ToString();

			apBar.fillAmount = (Mathf.Clamp01((float)p.APAmount / (float)p.APMaxLimit));
			// Progress within the current level: base 100, next 200 and exp 150 give 0.5;
			// InverseLerp clamps the result to 0..1.
			expBar.fillAmount = Mathf.InverseLerp(p.CurrentLevelBaseExp, p.NextLevelBaseExp, p.ExpAmount);
            vip.text = p.progressionLevel.ToString();
		}

		public void ShowLevelUp()
		{
			if (MainSceneController.Instance == null)
			{
				return;
			}
			// spawn by resource here
			GameObject rankUpGo = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Other/MenuRankUp") as GameObject));
			// Parented to the bar's parent at z -100 with unit scale.
			rankUpGo.transform.parent = this.gameObject.transform.parent;
			rankUpGo.transform.localPosition = new Vector3(0,0,-100);
			rankUpGo.transform.localScale = Vector3.one;

			RankUp rankUpScript = rankUpGo.GetComponent<RankUp>();
			rankUpScript.SetUp(oldLevel, oldAP, oldCurrentAP, oldFD);

			SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
		}

		[ContextMenu("Show Profile")]
		public void OnClick_Bar()
		{
			if (StoryPlayer.isShow)
				return;
			//Hack for crash when spam tap.
			if (!disableClick)
				MainSceneController.Instance.ShowProfile();
		}

		public void OnClick_RefillAP()
		{
			if (StoryPlayer.isShow)
				return;
			PlayerData p = MainGameController.RunningGame.playerInfo;
			// Offers to refill the missing AP, for example 30 when the limit is 50 and 20 remain.
			Utility.showAPPurchaseDialog(p.APMaxLimit - p.APAmount);
		}

		[ContextMenu("Buy Gems")]
		public void OnClick_BuyGems()
		{
			if (StoryPlayer.isShow)
				return;
			//Hack for crash when spam tap.
			if (!disableClick)
				MainSceneController.Instance.OnClick_PageShop();
		}

		[ContextMenu("Buy Coins")]
		public void OnClick_BuyCoins()
		{
			if (StoryPlayer.isShow)
				return;
			//Hack for crash when spam tap.
			if (!disableClick)
				MainSceneController.Instance.OnClick_PageShop();
		}
	}
