using UnityEngine;

// A battle HUD counter of what the enemies dropped (coins or chests): each drop adds to the count it shows.
public class UiDropped : MonoBehaviour
{
	public UIWidget widget;
	public UILabel count;
	public int total;

	public void Drop(Vector3 from, int amount)
	{
		total += amount;
		count.text = total.ToString();
	}
}
