/*
 * Keeps one skill branch whose cooldown counts destroyed blocks rather than time. A tap passes
 * only if IsEnabled is set and CanSelect, when present, agrees. It then goes to OnTap, and after
 * that to OnTriggerPrimarySkill while the primary skill is marked active, or to OnCancelTrigger
 * otherwise. SetPrimarySkillActive flips that choice and shows or hides the charge light with it.
 */
using System;
using UnityEngine;
using GameEngine_Pet.Skill;

// the god's skill orb: charges with the blocks the player destroys, casts the god skill when tapped charged
public class StrategyBall : MonoBehaviour
{
	public class SkillBranch
	{
		public SkillInfo_v2 skill;
		public int remain;

		public void SetupSkill(SkillInfo_v2 skill) { this.skill = skill; ResetCD(); }
		/// <summary>
		/// cdMax is cast to int, so a fractional cooldown is truncated. With no skill, zero
		/// remains.
		/// </summary>
		public void ResetCD() { remain = skill != null ? (int)skill.cdMax : 0; }
		public void FullCD() { remain = 0; }

		// counts a destroyed block; true once the skill is charged
		public bool Block(Block b)
		{
			if (skill == null) return false;
			// The count stops at zero, so every block after charging keeps returning true. For
			// example, cdMax 3 charges on the third block.
			if (remain > 0) remain--;
			return remain <= 0;
		}
	}

	public GameSystem_LinkMatch core;
	public ImageFromFile godLoader;
	public UITexture godIcon;
	public UISprite chargeLight;
	public GameObject detail;
	public bool IsEnabled;
	public bool isPrimaryActive;
	public SkillBranch primaryBranch = new SkillBranch();
	public Action<StrategyBall> OnTap, OnTriggerPrimarySkill, OnCancelTrigger;
	public Func<StrategyBall, bool> CanSelect;

	public SkillBranch PrimarySkillBranch { get { return primaryBranch; } }

	public void SetPrimarySkillActive(bool active)
	{
		isPrimaryActive = active;
		if (chargeLight != null) chargeLight.gameObject.SetActive(active);
	}

	public void hideComponents()
	{
		if (detail != null) detail.SetActive(false);
	}

	void OnClick()
	{
		if (!IsEnabled || (CanSelect != null && !CanSelect(this))) return;
		if (OnTap != null) OnTap(this);
		if (isPrimaryActive) { if (OnTriggerPrimarySkill != null) OnTriggerPrimarySkill(this); }
		else if (OnCancelTrigger != null) OnCancelTrigger(this);
	}
}
