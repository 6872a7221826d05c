/*
 * Fills a pet's detail popup in one call to ImportPet: name, property and clan; attack and
 * recovery totals with their buff and guild-raid addons; the self-damage rate; a seat arrow; and a
 * freshly rebuilt list of BuffDetailCell rows scrolled to the top. Each figure is colored green
 * when its addon is positive, red when negative and white otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using GameEngine_Battle;
using GameEngine_Pet.Skill;

public class PetBattleDetailPopup : MonoBehaviour {
	public CoreGameSystem core;

	public UILabel NameLabel;
	public UISprite PropertySprite;
	public UILabel AttackLabel;
	public UILabel HPLabel;
	public UILabel RHPLabel;
	public UILabel DefenseRateLabel;
	public UISprite ClanSprite;
	public UILabel ClanLabel;
	public UIScrollView BuffView;
	public UIScrollBar BuffBar;

	[SerializeField]
	protected UISprite _arrowSprite;

	[SerializeField]
	protected GameObject _buffStatusCellPrefab;

	public Pet _pet;

	public void ImportPet(Pet pet,int seat){

		_pet = pet;

		var prop = pet.GetProperty(true);
		var battle = BattleManager.GetCurrentBattle();
		bool isMainSceneController = MainSceneController.Instance != null;

		NameLabel.text = pet.PetData.Name;
		PropertySprite.spriteName = Utility.getPropertySpriteName(prop);
		var clan = pet.PetData.ClanList.First(PetClan.Get(1));
		ClanSprite.spriteName = Utility.getClanSpriteName(clan.ID);
		ClanLabel.text = clan.Clan;

		// ----------------------------------------------

		float atk = pet.Ability.atk;
		float totalAtk = atk + pet.GodAbility.atk;
		float atkAddon = 0f;
		float rhp = pet.Ability.rhp;
		float totalRhp = rhp + pet.GodAbility.rhp;
		float rhpAddon = 0f;

		foreach (var b in pet.GetAllBuffs<BuffAbility>(true, false, true)) {
			if(b.whichAbility == BuffAbility.Which.Attack) {
				totalAtk += b.GetAttack(atk, prop);
			}
			if (b.whichAbility == BuffAbility.Which.Recovery){
				totalRhp += b.GetRecovery(rhp);
			}
		}
		foreach (var b in pet.GetAllBuffs<BuffAbility>(false, true, true)) {
			if(b.whichAbility == BuffAbility.Which.Attack) {
				atkAddon += b.GetAttack(atk, prop);
			}
			if (b.whichAbility == BuffAbility.Which.Recovery){
				rhpAddon += b.GetRecovery(rhp);
			}
		}

		//BuffSelfDamage
		float selfDamage = 0f;
		// Up buffs lower selfDamage and Down buffs raise it, so a positive net value shows green.
		foreach(var b in pet.GetAllBuffs<BuffSelfDamage>(false, true, true)){
			if(b is BuffSelfDamage.Up){
				selfDamage -= b.v;
			}else if(b is BuffSelfDamage.Down){
				selfDamage += b.v;
			}
		}

		// -------------------------------
		// attack in GuildRaid
		//
		if(core!=null){
			if (core.IsGuildBoss) {
				BattleMode_GuildBoss m = core.modeGuildBoss;
				// In guild-boss battles each raid Attack or RHP buff adds an addon computed from
				// the base value, the clan id and the property.
				foreach(RaidAbility b in m.GetRaidBuffs<RaidAbility>()) {
					if(b is RaidAbility.Attack) {
						atkAddon += b.GetAddon(atk,clan.ID, (int)prop);
					}
					if (b is RaidAbility.RHP){
						rhpAddon += b.GetAddon(rhp,clan.ID, (int)prop);
					}
				}
			}
		}
		// --------------------------------

		AttackLabel.text = Mathf.FloorToInt(Mathf.Max(totalAtk + atkAddon, 1)).ToString();
		// The attack shown is floored and at least 1: a total of 120.7 with an addon of -30.2
		// shows 90, and this switch makes it red; a zero addon falls to the white default.
		switch(atkAddon.CompareTo(0f)) {
		default:
			AttackLabel.color = Color.white;
			break;
		case 1:
			AttackLabel.color = Color.green;
			break;
		case -1:
			AttackLabel.color = Color.red;
			break;
		}

		// ------------------
		int maxHP = Mathf.FloorToInt(pet.GetMaxHP(true));
		int hp = Mathf.FloorToInt(pet.GetHP ());

		HPLabel.text = hp.ToString ();
		HPLabel.color = Color.white;

		// ------------------
		RHPLabel.text = Mathf.FloorToInt(Mathf.Max(totalRhp+rhpAddon,1)).ToString();
		switch(rhpAddon.CompareTo(0f)) {
		default:
			RHPLabel.color = Color.white;
			break;
		case 1:
			RHPLabel.color = Color.green;
			break;
		case -1:
			RHPLabel.color = Color.red;
			break;
		}

		// ------------------
		DefenseRateLabel.text = selfDamage.ToString("0.00")+"%";
		switch(selfDamage.CompareTo(0f)) {
		default:
			DefenseRateLabel.color = Color.white;
			break;
		case 1:
			DefenseRateLabel.color = Color.green;
			break;
		case -1:
			DefenseRateLabel.color = Color.red;
			break;
		}

		// charm the arrow
		if (pet.IsEnemy || isMainSceneController) {
			// Enemies, and popups opened while a MainSceneController exists, get no seat arrow.
			_arrowSprite.gameObject.SetActive(false);
		} else if(_arrowSprite != null) {
			_arrowSprite.gameObject.SetActive(true);
			Vector3 pos = Vector3.zero;
			// Co-op layouts place four seats and normal ones five; any other seat leaves the arrow
			// at the origin.
			if(battle.IsCoopBattle){
				switch(seat){		// the position for coop
				case 0: pos = new Vector3(-256, -240, 0); break;
				case 1: pos = new Vector3(-100, -240, 0); break;
				case 2: pos = new Vector3(-12, -240, 0); break;
				case 3: pos = new Vector3(76, -240, 0); break;
				}
			}else{
				switch(seat){		// the position for normal
				case 0: pos = new Vector3(-268, -240, 0); break;
				case 1: pos = new Vector3(-169, -240, 0); break;
				case 2: pos = new Vector3(-70, -240, 0); break;
				case 3: pos = new Vector3(29, -240, 0); break;
				case 4: pos = new Vector3(128, -240, 0); break;
				}
			}
			_arrowSprite.transform.localPosition = pos;
		}

		// clear the buff's list
		for(int i=0; i<BuffView.transform.childCount; i++){
			Transform go = BuffView.transform.GetChild(i);
			go.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(go.gameObject);
		}
		// Destroy only takes effect at end of frame, so the loop hides each child and
		// DetachChildren empties the view now, leaving the new group as its only child.
		BuffView.transform.DetachChildren();

		// -- buff list group
		GameObject block = new GameObject("Buff Group");
		Transform blockTrans = block.transform;
		blockTrans.parent = BuffView.transform;
		blockTrans.Reset();
		UIWidget blockWidget = block.AddComponent<UIWidget>();
		// A 2x2 group anchored to the top center of the scroll view gives the rows a fixed origin;
		// its anchors refresh only on enable.
		blockWidget.height = blockWidget.width = 2;
		blockWidget.SetAnchor(BuffView.transform);
		blockWidget.leftAnchor.Set(0.5f, -1);
		blockWidget.rightAnchor.Set(0.5f, 1);
		blockWidget.bottomAnchor.Set(1f, -2);
		blockWidget.topAnchor.Set(1f, 0);
		blockWidget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
		blockWidget.ResetAndUpdateAnchors();

		// -- create buff list
		float height = 0;
		Transform preBuffTransform = null;
		// Only buffs flagged showOnDetail get a row; rows start 90 units apart going down, then
		// each row's top is anchored to the previous row's back widget so a taller row pushes the
		// next one down.
		foreach (var b in pet.GetAllBuffs<Skill.Status_Buff>(true, true, true)) {
			if(b.showOnDetail){
				var go = UnityEngine.Object.Instantiate(_buffStatusCellPrefab) as GameObject;
				go.transform.parent = blockTrans;
				go.transform.Reset();
				go.transform.localPosition = new Vector3(0,height,0);
				height -= 90f;
				var buffCell = go.GetComponent<BuffDetailCell>();
				buffCell.Set(b);
				if(preBuffTransform!=null){
					buffCell.widget.topAnchor.Set(preBuffTransform, 0,0);
				}
				buffCell.widget.UpdateAnchors();
				preBuffTransform = buffCell.back.transform;
			}
		}
		// The scroll bar returns to the top after the rebuild.
		BuffBar.value = 0f;
		BuffBar.ForceUpdate();
	}
}
