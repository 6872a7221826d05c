using GameEngine_Pet.Skill;

// raises the damage multiple each combo adds
public class BlockComboMultiple : BlockDestroyTrigger
{
	public int v, u;

	public float GetComboMultiple(int combo, float multiple)
	{
		return isEffect ? multiple + CalcVU(v, u, multiple) : multiple;
	}
}
