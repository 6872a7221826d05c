/*
 * Fills one row of a buff list: Set colors the description green for passive or positive buffs and
 * red for negative ones, shows a fixed passive label or the remaining turns, and loads the icon,
 * while Height exposes the row's widget height.
 */
using UnityEngine;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using GameEngine_Pet.Skill;

public class BuffDetailCell : MonoBehaviour {
	public UIWidget widget;
	public UIWidget back; 
	public UILabel DescLabel ;
	public UILabel lastTimeLabel ;
	public UITexture Icon ;
	
	public ImageFromFile loader;
	
	public void Set(Skill.Status_Buff buff){
		Color c = Color.white;
		if(buff.isPassive){
			c = new Color32(17, 255, 0, 255);
		}else if(buff.isPositive){
			c = new Color32(17, 255, 0, 255);
		}else if(buff.isNegative){
			c = new Color32(255, 0, 17, 255);
		}
		
		var affect =buff.GetBuffAffect();
		DescLabel.text =  buff.GetDescription();
		DescLabel.color = c;
		DescLabel.height = 20;
		
		
		if(buff.isPassive) {
			lastTimeLabel.text = "被動技能效果";
		} else {
			lastTimeLabel.text =  buff.GetTurnRemain();
		}
		
		// icon
		var icon_id = affect.IconId;
		// An empty icon id from the affect falls back to the buff's own icon before the path under
		// /buff/icon/ is built.
		if(string.IsNullOrEmpty(icon_id)){
			icon_id = buff.GetIcon();
		}
		loader.LoadTex("/buff/icon/"+icon_id+".png");
	}
	
	public int Height {
		get{ return widget.height; }
	}
}
