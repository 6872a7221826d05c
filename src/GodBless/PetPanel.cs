/*
 * Connects a pet's body object to its battle UI. The body is the child named PetBody, and PetObj
 * reads the Pet component from it. setIsPlayer attaches a buff-icon grid to that Pet and, for
 * opponents, builds an HP bar with a skill-turn sprite and a turn label. setStandByPostion then
 * places the body and those widgets, so it must run after setIsPlayer. In PvP battles the
 * opponent's HP bar and skill-turn sprite are created but hidden.
 */
using UnityEngine;
using GameEngine_Battle;

public class PetPanel : MonoBehaviour
{
	public GameObject _petObject;
	public GameObject _hpBarObject;
	public GameObject _turnsObject;
	public GameObject _skillTurnsObject;
	public string petId = string.Empty;
	public bool isPlayer = true;

	// Use this for initialization
	void Start () 
	{
		if(_petObject == null)
		{
			// Falls back to the child named PetBody when no body was assigned in the Inspector.
			_petObject = gameObject.transform.FindChild ("PetBody").gameObject;
		}
	}

	public void setIsPlayer(bool isPlayer)
	{
		this.isPlayer = isPlayer;
		if(_petObject == null)
		{
			_petObject = gameObject.transform.FindChild ("PetBody").gameObject;
		}
		// Everything below needs a Pet component on the body; without one, no grid or bar is
		// created.
		var _pet = PetObj;
		if(_pet)
		{
			var _g = GameObject.Instantiate(Resources.Load ("Prefabs/Pets/BuffIconContainer") as GameObject) as GameObject;
			// Setting the parent keeps the world scale, so the local scale is reset to one to
			// match the pet body.
			_g.transform.parent = _pet.gameObject.transform;
			_g.transform.localScale = Vector3.one;
			_pet.BuffIconConainer = _g.GetComponent<UIGrid>();
			if(!isPlayer)
			{
				_hpBarObject = Instantiate(Resources.Load ("Prefabs/PuzzleGame/UI/NGUI Pro/PetHP")) as GameObject;
				_hpBarObject.transform.parent = _pet.gameObject.transform;
				// The negative x scale mirrors the bar horizontally.
				_hpBarObject.transform.localScale = new Vector3(-1,1,-100);
				BlockType type = _pet.GetProperty(false);
				_pet.HPBarObject = _hpBarObject;
				_pet.setupProperty(type);
				_pet._hpBarGuage = _hpBarObject.transform.GetComponentInChildren<HP_Animation_bar>();
				_skillTurnsObject = _hpBarObject.transform.Find("SkillTurnSprite").gameObject;
				_pet._skillTurnLabel = _skillTurnsObject.transform.Find("SkillTurn").GetComponent<UILabel>();
				_pet._turnLabel = _hpBarObject.transform.Find("turnLabel").GetComponent<UILabel>();
				_turnsObject = _pet._turnLabel.gameObject;
				if(BattleManager.GetCurrentBattle() != null && BattleManager.GetCurrentBattle().IsPVPBattle)
				{
					_skillTurnsObject.SetActive(false);
					_hpBarObject.SetActive(false);
				}
				_pet._hpBarGuage.setProgress(1,0);
			}
		}
	}
	
	/// <summary>
	/// Reads the buff grid and, for opponents, the HP bar that setIsPlayer creates, so calling it
	/// first would find them missing.
	/// </summary>
	public void setStandByPostion(Vector3 postion)
	{
		if(_petObject == null)
		{
			_petObject = gameObject.transform.FindChild ("PetBody").gameObject;
		}
		if(_petObject)
		{
			// The chained assignment also stores the position as the Pet's standby position.
			_petObject.transform.localPosition = PetObj._standbyPosition = postion;
		}
		if(!isPlayer)
		{
			// The bar sits half the body sprite's height plus 10 above the centre, so a height of
			// 200 gives y 110. The buff icons go 25 higher, at 135.
			_hpBarObject.transform.localPosition = new Vector3(0,_petObject.GetComponent<UISprite>().height * 0.5f + 10, -100);
			PetObj.BuffIconConainer.gameObject.transform.localPosition = new Vector3(_hpBarObject.transform.localPosition.x, _hpBarObject.transform.localPosition.y + 25, _hpBarObject.transform.localPosition.z);
		}
		else
		{
			PetObj.BuffIconConainer.gameObject.transform.localPosition = new Vector3(0, _petObject.GetComponent<UISprite>().height * 0.5f + 10, postion.z);
		}
	}

	public Pet PetObj
	{
		get{
			if(_petObject != null)
			{
				return _petObject.GetComponent<Pet>();
			}else
			{
				return null;
			}
		}
	}
}
