/*
 * Shows the line segments that leave one grid cell toward a neighbouring cell. Reset hides all six
 * segments. LinkTo only ever turns one on, so callers reset before relinking. A target in another
 * column but on the same row takes the upper diagonal from even columns and the lower one from odd
 * columns. For example, a cell at (2,3) linking to (1,3) shows TopL, and a cell at (3,3) linking
 * to (1,3) shows BotL.
 */
using UnityEngine;

public class ConnectLines : MonoBehaviour
{
	[Header("Compontent")]
	public GameObject Top;
	public GameObject TopL;
	public GameObject TopR;
	public GameObject Bot;
	public GameObject BotL;
	public GameObject BotR;

	[Header("Config")]
	[Range(0, 6)]
	public int x = 0;
	[Range(0, 5)]
	public int y = 0;

	public void Reset()
	{
		Top.SetActive(false);
		TopL.SetActive(false);
		TopR.SetActive(false);
		Bot.SetActive(false);
		BotL.SetActive(false);
		BotR.SetActive(false);
	}

	public void LinkTo(int x, int y)
	{
		if (x == this.x)
		{
			// Linking to itself shows nothing.
			if (y == this.y) return;

			if (y < this.y)
			{
				Top.SetActive(true);
			}
			else
			{
				Bot.SetActive(true);
			}
		}
		else if (x < this.x)
		{
			if (y < this.y)
			{
				TopL.SetActive(true);
			}
			else if (y > this.y)
			{
				BotL.SetActive(true);
			}
			else
			{
				if ((this.x & 1) == 0)
				{
					TopL.SetActive(true);
				}
				else
				{
					BotL.SetActive(true);
				}
			}
		}
		else
		{
			if (y < this.y)
			{
				TopR.SetActive(true);
			}
			else if (y > this.y)
			{
				BotR.SetActive(true);
			}
			else
			{
				if ((this.x & 1) == 0)
				{
					TopR.SetActive(true);
				}
				else
				{
					BotR.SetActive(true);
				}
			}
		}
	}
}
