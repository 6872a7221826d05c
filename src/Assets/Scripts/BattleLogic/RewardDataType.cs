/// <summary>
/// Gives RewardType.Gold a second name, GOLD_AMOUNT, as a compile-time constant.
/// </summary>
public static class RewardDataType
{
	public const RewardType GOLD_AMOUNT = RewardType.Gold;
}
