/*
 * Shows a rank as a sprite on this GameObject's UISprite, giving each of S to D its own sprite and
 * every other rank, including NONE, the empty sprite.
 */
using UnityEngine;

public class RankIconModule : MonoBehaviour
{
	private PvPData.ERank m_Rank = PvPData.ERank.NONE;

	private void AdjustRankIcon(PvPData.ERank rank)
	{
		string name = string.Empty;
		switch (rank)
		{
		case PvPData.ERank.D:
			name = "PVPIcon_Back_D";
			break;

		case PvPData.ERank.C:
			name = "PVPIcon_Back_C";
			break;

		case PvPData.ERank.B:
			name = "PVPIcon_Back_B";
			break;

		case PvPData.ERank.A:
			name = "PVPIcon_Back_A";
			break;

		case PvPData.ERank.S:
			name = "PVPIcon_Back_S";
			break;

		default:
			name = "PVPIcon_Back_Empty";
			break;
		}

		// Writes the sprite name only when it differs from the current one.
		if (GetComponent<UISprite>().spriteName != name)
		{
			GetComponent<UISprite>().spriteName = name;
		}
	}

	// Use this for initialization
	private void Start()
	{
		// Needed because the setter redraws only on change: a rank left at its starting NONE would
		// otherwise never be drawn.
		AdjustRankIcon(this.m_Rank);
	}

	// Update is called once per frame
	private void Update()
	{

	}

	public void resize(){}

	#region Public Properties

	public PvPData.ERank Rank
	{
		get
		{
			return this.m_Rank;
		}

		set
		{
			if (this.m_Rank != value)
			{
				this.m_Rank = value;
				AdjustRankIcon(this.m_Rank);
			}
		}
	}

	#endregion
}
