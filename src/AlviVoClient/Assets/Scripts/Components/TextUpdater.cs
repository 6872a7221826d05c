/*
 * Counts a label from one number to another over a set duration while pulsing it to 1.5× scale and
 * back, then removes itself.
 */
using UnityEngine;

public class TextUpdater : MonoBehaviour
{
	[SerializeField]
	private UILabel _label;
	
	private int _initialValue;
	private int _finalValue;
	
	private string _format;
	
	private float _duration;
	private float timeElapsed;
	
	public void Set(UILabel label,
					int   initialValue,
					int   finalValue,
					float duration,
					string format = "N0")
	{
		_label = label;
		_initialValue = initialValue;
		_finalValue = finalValue;
		_duration = duration;
		_format = format;
		
		_label.text = _initialValue.ToString(_format);
		CommonMethod.scaleTo(label.gameObject, new Vector3(1.5f, 1.5f, 1.5f), duration / 2.0f, 0f, 
						UITweener.Style.Once, UITweener.Method.Linear, () => {
			CommonMethod.scaleTo(label.gameObject, Vector3.one, duration / 2.0f, 0f, UITweener.Style.Once,
				UITweener.Method.Linear, null);
		});
	}
	
	void Update()
	{
		timeElapsed += Time.deltaTime;
		if(timeElapsed > _duration)
		{
			// Once past the duration, the exact final value is shown and the component destroys
			// itself.
			_label.text = _finalValue.ToString(_format);
			Destroy(this);
		}
		else
		{
			// Example: counting 0 to 100 over 2 s shows 25 at 0.5 s. Because a float is formatted,
			// N0 rounds to a whole number and groups the digits.
			float progress = Mathf.Lerp(_initialValue, _finalValue, timeElapsed/_duration);
			_label.text = progress.ToString(_format);
		}
	}
}
