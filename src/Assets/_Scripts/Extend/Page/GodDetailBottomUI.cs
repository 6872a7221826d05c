public class GodDetailBottomUI : DetailBottomUI
{
	public UILabel godName;

	public void Set(GameEngine_Pet.GodBaseInfo god)
	{
		godName.text = god.Name;
	}
}
