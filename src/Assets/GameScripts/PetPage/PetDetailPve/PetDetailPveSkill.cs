/*
 * Fills a skill panel with icon, name, description, cooldown and level. Hide mode masks the text
 * with question marks but still shows the icon, and it hides the detail button. After 0.2 s,
 * CheckArea turns the description's scroll collider on only when the printed text is taller than
 * the visible area.
 */
using UnityEngine;

public class PetDetailPveSkill : MonoBehaviour
{
	// Data
	public UITexture icon;
	public UILabel name, desc;
	public UILabel cd, level;

	public UIScrollView view;
	public UIScrollBar bar;
	public BoxCollider descArea;
	public UIButton skillDetailButton;

	// Quest mark
	public void OnClick_QMark() {}

	// Set
	internal void Set(GameEngine_Pet.Skill.SkillInfo_v2 skill, bool isHideMode = false) {
		// A null skill only hides the detail button, so the labels and icon keep whatever was
		// shown before.
		if (skill != null) {
			icon.mainTexture = AssetsManager.CreateSkillIconTextureWithIconId(skill.IconId);
			if (isHideMode) {
				name.text = "?????";
				desc.text = "????????????";
				cd.text = "?";
				level.text = "?";
			} else {
				name.text = skill.Name;
				desc.text = skill.Description.RemoveBBCode().ReplaceNewLine().Trim();
				cd.text = skill.cd.ToString();
				level.text = skill.lv.ToString("0");
			}
			skillDetailButton.gameObject.SetActive(!isHideMode);
			Invoke("CheckArea", 0.2f);
		} else {
			skillDetailButton.gameObject.SetActive(false);
		}
	}

	private void CheckArea() {
		// Visible height is the clip region height minus the soft edge at both ends. For example,
		// a 300 clip with softness 10 leaves 280, so a 350-high description enables the collider.
		float panelHeight = view.panel.finalClipRegion.w - view.panel.clipSoftness.y * 2;
		descArea.enabled = (desc.printedSize.y.CompareTo(panelHeight) > 0);
	}
}
