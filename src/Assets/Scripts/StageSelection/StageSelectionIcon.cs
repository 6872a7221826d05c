/*
 * Sets a stage button's look and clickability from its selection status. Setting Status stores the
 * value, swaps the icon sprite and turns the BoxCollider on or off. The disabled and cleared
 * states also hide the current-stage cursor. Any other status value is stored with no visual
 * change.
 */
using UnityEngine;

public class StageSelectionIcon : StageSelectionIconBase
{

	[SerializeField] protected UISprite					_iconSprite;

	protected GameObject								_currentStageCursorPrefab;

	private StageSelectionStatus						_status;

    public GameObject _currentStageCursorObj;
    public GameObject unlockTips;
    public StageDropTips dropTips;
    public GameObject missionTab;
    public UISprite missionCrown;
    public UILabel missionCount;

    public StageSelectionIcon()
    {
		
    }




    public StageSelectionStatus Status
	{
		get
		{
			return _status;
		}
		set 
		{
			_status = value;
			
			if (value == StageSelectionStatus.StatusDisabled)
			{
				if (_currentStageCursorObj != null) {

                    _currentStageCursorObj.SetActive(false);
				}
				// A disabled stage shows the lock sprite and, with its collider off, receives no
				// clicks.
				_iconSprite.spriteName = "lock_icon";
				GetComponent<BoxCollider>().enabled = false;
			}
			
			else if (value == StageSelectionStatus.StatusUnCleared)
			{
				// An uncleared stage leaves the cursor as it was, unlike the disabled and cleared
				// states.
				_iconSprite.spriteName = " ";
				GetComponent<BoxCollider>().enabled = true;
			}
			
			else if (value == StageSelectionStatus.StatusCleared)
			{
                if (_currentStageCursorObj != null)
                {
                    _currentStageCursorObj.SetActive(false);
				}
				_iconSprite.spriteName = " ";
				GetComponent<BoxCollider>().enabled = true;
			}
		}
	}

	public void ChangeIconSprite(string spriteName)
	{
		_iconSprite.spriteName = spriteName;
		_iconSprite.MakePixelPerfect();
		Vector2 sizeVector = _iconSprite.localSize;
		// The size is first made pixel-perfect and then halved, with truncation: a 65x48 sprite
		// becomes 32x24.
		_iconSprite.SetDimensions((int)(sizeVector.x * 0.5f), (int)(sizeVector.y * 0.5f));
	}
}
