/// <summary>
/// Reasons a PvP reward exchange can fail; PEE_MAX ends the list.
/// </summary>
public enum PvPExchangeError
{
	PEE_None,
	PEE_Rank,
	PEE_Quantity,
	PEE_Expired,
	PEE_MAX
}
