/*
 * Fills passive-skill cells with skills in order, ignoring any skills beyond the number of cells.
 * The first cell's refresh button is hidden. OnExit destroys the whole panel.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Pet.Skill;
using GameEngine_Pet;

namespace GameEngine_Pet
{
public class PetAwakenPanel : MonoBehaviour {
	public List<PassiveSkillCell> Cells;

	public void OnExit(){
		Destroy(gameObject);
	}

	public void ImportSkills(List<GameEngine_Pet.Skill.SkillInfo_v2> skills, string petSerialId){

		for(int i = 0; i < skills.Count; i++){
			if(i < Cells.Count)
			{
				var cell = Cells[i];
				cell.ImportSkillInfo(skills[i], petSerialId, i);
				// Only the first cell loses its refresh button.
				if(i == 0){
					cell.RefreshBtn.gameObject.SetActive (false);
				}
			}
		}
	}
}
}
