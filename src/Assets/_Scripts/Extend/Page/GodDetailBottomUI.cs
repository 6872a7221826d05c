/*
 * Fills a god's detail labels. A god counts as owned when it has serialized data with a star id of
 * 0 or more; it then shows its level and computed HP, attack and recovery. Otherwise the level
 * shows "-" and the base stats are shown truncated to int.
 */
using GameEngine_Pet;

public class GodDetailBottomUI : DetailBottomUI
{
	public UILabel lb_name;
	public UILabel lb_level;
	public UILabel lb_hp;
	public UILabel lb_atk;
	public UILabel lb_rhp;
	public UILabel lb_starSoul;

	public void Set(GodBaseInfo god)
	{
		GodSerializedData serial = god.SerialGodData;
		bool owned = serial != null && serial.starData != null && serial.starData.Id >= 0;
		lb_name.text = god.Name;
		lb_level.text = owned ? "Lv." + serial.currentLv + "/" + serial.maxLv : "-";
		lb_hp.text = owned ? serial.FullHP.ToString() : ((int)god.base_hp).ToString();
		lb_atk.text = owned ? serial.Attack.ToString() : ((int)god.base_atk).ToString();
		lb_rhp.text = owned ? serial.RecoveryHP.ToString() : ((int)god.base_rhp).ToString();
		lb_starSoul.text = god.starSoul.ToString();
	}
}
