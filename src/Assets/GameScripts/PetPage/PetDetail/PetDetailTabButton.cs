/*
 * A tab button that forwards clicks to btnClickedDelegate with itself as the sender. It also
 * stores a selected flag and its content panel; the flag only holds a value and changes no visuals
 * here.
 */
using UnityEngine;

public class PetDetailTabButton : MonoBehaviour
{
	public UISprite myImage;
	public string normalName, selectedlName;
	public UIButton Button;

	public delegate void ClickDelegate(PetDetailTabButton sender);
	public PetDetailTabButton.ClickDelegate btnClickedDelegate;

	protected bool isSelected;

	protected UIPanel contentPage;

	public bool IsSelected 
	{
		get { return this.isSelected; }
		set { isSelected = value; }
	}

	public UIPanel ContentPage
	{
		get {return contentPage;}

		// Write-once: later assignments are ignored while a page is already set.
		set
		{
			if (contentPage == null)
			{
				contentPage = value;
			}
		}
	}

	void Start () {

	}

	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Does nothing when no listener is attached.
	/// </summary>
	public void btn_ckicked(UISprite sender){
		if (btnClickedDelegate != null)
		{
			btnClickedDelegate(this);
		}
	}
}
