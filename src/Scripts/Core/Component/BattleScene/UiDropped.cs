using UnityEngine;

// A battle counter of what fell from the enemies (chests, coins): each drop adds to the count it shows.
public class UiDropped : MonoBehaviour
{
	public UIWidget widget;
	public UILabel label;
	public int count;

	public void Drop(Vector3 from, int amount)
	{
		count += amount;
		label.text = count.ToString();
	}
}
