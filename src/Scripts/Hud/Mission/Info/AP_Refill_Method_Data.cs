/*
 * Holds one action-point refill option. The method field starts as None.
 */
using SimpleJSON;

public class AP_Refill_Method_Data {

	public int QTY;
	public RewardData item;
	public AP_Purchase_Data apData;
	public AP_Purchase_Setting.AP_Refill_Method method = AP_Purchase_Setting.AP_Refill_Method.None;

	
}
