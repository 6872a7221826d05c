/// <summary>
/// At 10 percent, about one Pithulu enemy in ten carries the egg block.
/// </summary>
public static class Constant
{
	// percent chance that a Pithulu enemy carries the special (egg) block
	public const int PITHULU_EGG_CHANCE = 10;
}
