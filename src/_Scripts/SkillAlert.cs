/*
 * Start wires the launch and cancel buttons and fills the label from the pet's runtime skill. Each
 * button copies its handler to a local, destroys the popup and then calls the handler. Launching
 * does nothing while disableLaunch is set.
 */
using System;
using UnityEngine;

// the popup that shows a pet's active skill and asks to launch it
public class SkillAlert : MonoBehaviour
{
	public UILabel _description;
	public UIButton _launchBtn, _cancelBtn;
	public Pet _pet;
	public int seat = -1;
	public bool disableLaunch;
	public Action<Pet> onLaunchConfirmed;
	public Action<bool> onLaunchCancelled;

	void Start()
	{
		EventDelegate.Set(_launchBtn.onClick, OnClick_Launch);
		if (_cancelBtn != null) EventDelegate.Set(_cancelBtn.onClick, OnClick_Cancel);
		UpdateUI();
	}

	public void UpdateUI()
	{
		// With no pet, the label and button keep their current state.
		if (_pet == null) return;
		var skill = _pet.runtimeSkill.skill;
		_description.text = skill != null ? skill.Name + "\n" + skill.Description : string.Empty;
		_launchBtn.isEnabled = !disableLaunch;
	}

	public void OnClick_Launch()
	{
		if (disableLaunch) return;
		Action<Pet> confirmed = onLaunchConfirmed;
		Destroy(gameObject);
		if (confirmed != null) confirmed(_pet);
	}

	public void OnClick_Cancel()
	{
		Action<bool> cancelled = onLaunchCancelled;
		Destroy(gameObject);
		if (cancelled != null) cancelled(true);
	}
}
