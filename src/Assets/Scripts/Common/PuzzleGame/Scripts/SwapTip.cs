/*
 * Keeps a limit and mirrors each new value into countLabel's text.
 */
using UnityEngine;

public class SwapTip : MonoBehaviour
{
	public UILabel countLabel;
	int limit;

	public int LimitCount
	{
		get { return limit; }
		set { limit = value; countLabel.text = value.ToString(); }
	}
}
