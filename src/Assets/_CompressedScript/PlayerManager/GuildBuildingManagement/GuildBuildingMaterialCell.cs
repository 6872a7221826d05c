/*
 * Quantity picker for one material. The player's owned count is DisplayQTY, and the chosen amount
 * is _requestQTY, kept between 0 and DisplayQTY. A tap adds or removes one, and holding a button
 * repeats the step from Update at a shrinking interval. Every change goes through updateQTYLabel,
 * which redraws and reports the new amount through OnItemQTYChanged unless told to skip.
 */
using UnityEngine;

public class GuildBuildingMaterialCell : MonoBehaviour {

	public delegate void OnItemQTYChangedDelegate(GuildBuildingMaterialCell cell, int qty,bool skipExpChangeChecking,bool fromResponse);
	
	[SerializeField]
	ItemIconController itemController;
	[SerializeField]
	UILabel lb_owmQty;
	[SerializeField]
	UIButton btn_reduceItem;
	[SerializeField]
	UIButton btn_addItem;
	
	public int RequestQTY{ get{return  _requestQTY;}}
	public ItemIconController ItemController{ get{return itemController;}}
	
	public int DisplayQTY;
	protected int _requestQTY = 0;
	public ItemData ItemData = null;
	public OnItemQTYChangedDelegate OnItemQTYChanged;
	
	protected int onPressFlag = 0;
	protected float onPressTimerLimit = 0.3333f;
	protected float onPressTimer = 0;
	protected int onPressLevelCount = 0;
	public void setupItem(ItemData item, int playerQTY = 0,bool fromResponse=false)
	{
		this.ItemData = item;
		itemController.setupItemData(item, RestorePageId.GuildBuilding, "");
		// Resetting the chosen amount also fires the change callback, so listeners see 0.
		_requestQTY = 0;
		DisplayQTY = playerQTY;
		updateQTYLabel(false,fromResponse);
	}
	
	private void updateQTYLabel(bool skipExpChangeChecking=false,bool fromResponse=false)
	{
		
		// The reduce button is hidden at zero, and the icon turns grey when nothing is owned.
		if (_requestQTY > 0)
		{
			lb_owmQty.text = "[B6FF00FF]" + _requestQTY + "[-]/" + DisplayQTY;
			btn_reduceItem.gameObject.SetActive(true);
		}
		else
		{
			lb_owmQty.text = (DisplayQTY).ToString();
			btn_reduceItem.gameObject.SetActive(false);
		}
		
		if(DisplayQTY>0)itemController.GetComponent<UI2DSprite>().color=Color.white;
		else itemController.GetComponent<UI2DSprite>().color=Color.grey;
		
		if (!skipExpChangeChecking && OnItemQTYChanged != null)
			OnItemQTYChanged(this, _requestQTY,skipExpChangeChecking,fromResponse);
	}

	public void ItemIconDidClick(ItemIconController itemIcon)
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
		AddItem();
	}

	public void AddItem(bool skipExpChangeChecking = false)
	{
		if ((_requestQTY + 1) <= DisplayQTY)
			_requestQTY ++;

		updateQTYLabel(skipExpChangeChecking);
	}

	public void ReduceItem(bool skipExpChangeChecking = false)
	{
		_requestQTY--;
		if (_requestQTY < 0)
			_requestQTY = 0;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
		updateQTYLabel(skipExpChangeChecking);
	}
	
	/// <summary>
	/// Starts hold-to-repeat only if one more step in that direction is possible; switching
	/// direction clears the counters first.
	/// </summary>
	public void onPressedTargetLvButton(GameObject sender)
	{
		if (sender == btn_addItem.gameObject)
		{
			if ((_requestQTY + 1) <= DisplayQTY)
			{
				if (onPressFlag == -1)
					resetOnPress();
				
				onPressFlag = 1;
			}
		}
		else if (sender == btn_reduceItem.gameObject)
		{
			if ((_requestQTY - 1) >= 0)
			{
				if (onPressFlag == 1)
					resetOnPress();
						
				onPressFlag = -1;
			}
		}
	}

	/// <summary>
	/// While a button is held, steps 1 to 4 come a third of a second apart. After that the interval
	/// is 0.1 s, dropping to 0.05, 0.025 and 0.005 s as onPressLevelCount passes 4, 20 and 40.
	/// Going past either bound clamps the amount, stops the repeat and skips the sound.
	/// </summary>
	void Update()
	{
		if (onPressFlag != 0)
		{
			onPressTimer += Time.deltaTime;
			if (onPressTimer >= onPressTimerLimit)
			{
				onPressTimer = 0;
				if (Mathf.Abs(onPressLevelCount) > 2)
					onPressTimerLimit = 0.1f;

				if (Mathf.Abs(onPressLevelCount) > 4)
					onPressTimerLimit = 0.05f;

				if (Mathf.Abs(onPressLevelCount) > 20)
					onPressTimerLimit = 0.025f;
						
				if (Mathf.Abs(onPressLevelCount) > 40)
					onPressTimerLimit = 0.005f;

				onPressLevelCount += onPressFlag;
				_requestQTY += onPressFlag;
				bool isValid = true;
				if (_requestQTY > DisplayQTY)
				{
					_requestQTY = DisplayQTY;
					resetOnPress();
					isValid = false;
				}

				if (_requestQTY < 0)
				{
					_requestQTY = 0;
					resetOnPress();
					isValid = false;
				}

				if (isValid == true)
					SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
					
				updateQTYLabel();
			}
		}
	}

	public void onReleaseTargetLvButton(GameObject sender)
	{
		resetOnPress();
	}

	/// <summary>
	/// Restores the initial one-third-second interval and clears the direction and counters.
	/// </summary>
	protected void resetOnPress()
	{
		onPressFlag = 0;
		onPressTimer = 0;
		onPressLevelCount = 0;			
		onPressTimerLimit = 0.3333f;
	}
}
