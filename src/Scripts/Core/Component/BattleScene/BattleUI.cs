/*
 * Holds the battle screen's widget references as inspector fields. The nested HpBar and RoundLimit
 * write their labels as "current/max", and WaveInfo only holds references.
 */
using UnityEngine;

public class BattleUI : MonoBehaviour
{
	public class HpBar : MonoBehaviour
	{
		public UIProgressBar bar;
		public UILabel label;

		public void Set(int hp, int max, bool animate = true)
		{
			// A max of 0 or less shows an empty bar. 150 of 600 fills 0.25, and HP above max fills
			// 1.
			bar.value = max > 0 ? Mathf.Clamp01((float)hp / max) : 0f;
			label.text = hp + "/" + max;
		}
	}

	public class WaveInfo : MonoBehaviour
	{
		public UIWidget ui;
		public UILabel wave;
	}

	public class RoundLimit : MonoBehaviour
	{
		public UIWidget widget;
		public UILabel label;
		public int limit;

		/// <summary>
		/// limit must be set first: round 3 with limit 10 shows "3/10".
		/// </summary>
		public void SetRound(int round) { label.text = round + "/" + limit; }
	}

	public UIButton btnPause, btnChat, btnSkipAni;
	public ButtonAuto btnAuto;
	public ButtonPass btnPass;
	public CutScene cutScene;
	public StoryPlayer Story;
	public Transform drawAfter;
	public WaveInfo battleWave;
	public RoundLimit roundLimit;
	public UiDropped dropChest, dropCoins;
	public HpBar playerHpBar, enemyHpBar;
}
