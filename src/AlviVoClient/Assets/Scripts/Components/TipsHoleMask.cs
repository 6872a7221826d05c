/*
 * Shared mask panel whose hole texture is sized and placed through HoleSize and HolePosition.
 */
using UnityEngine;

public class TipsHoleMask : MonoBehaviour
{
	[SerializeField]
	private UITexture _holeTexture;

	private Vector2 _holeSize = new Vector2(200.0f, 200.0f);
	public  Vector2 HoleSize
	{
		get { return _holeSize; }
		set
		{
			_holeSize = value;
			// Sizes are truncated to whole units, so 150.7 becomes 150.
			_holeTexture.width  = (int) _holeSize.x;
			_holeTexture.height = (int) _holeSize.y;
		}
	}

	private Vector2 _holePosition = new Vector2(0.0f, 0.0f);
	public  Vector2 HolePosition
	{
		get { return  _holePosition; }
		set
		{
			_holePosition = value;
			_holeTexture.transform.localPosition = _holePosition;
		}
	}

	private static TipsHoleMask _sharedInstance;

	/// <summary>
	/// The first call instantiates the prefab under the object named "Camera". If that object is
	/// missing it returns null and tries again on the next call. A destroyed instance compares
	/// equal to null, so it is rebuilt.
	/// </summary>
	public static TipsHoleMask SharedHoleMask()
	{
		if (_sharedInstance == null)
		{
			var UIRoot = GameObject.Find("Camera");
			if (UIRoot != null)
			{
				var _maskPanel = Object.Instantiate(Resources.Load("Prefabs/Common/TipsHoleMaskPanel") as GameObject) as GameObject;
				_maskPanel.transform.parent        = UIRoot.transform;
				_maskPanel.transform.localScale    = Vector3.one;
				_maskPanel.transform.localPosition = Vector3.zero;
	
				_sharedInstance = _maskPanel.GetComponent<TipsHoleMask>();

				return _sharedInstance;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return _sharedInstance;
		}
	}
}
