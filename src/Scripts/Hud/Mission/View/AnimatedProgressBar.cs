/*
 * Animates a UISprite's fill amount toward a target value. setProgress stores the target and a
 * per-frame step, and Update adds that step once per frame until it reaches or passes the target,
 * then snaps to it.
 */
using UnityEngine;

public class AnimatedProgressBar : MonoBehaviour {
	
	public UISprite GuageSprite;
	protected float _toProgress; 
	protected float _deltaProgress;
	protected bool _isForward;
	
	private void Awake()
	{
        // Seeding the target with the current fill keeps Update idle until setProgress is called.
        _toProgress = this.GuageSprite.fillAmount;
    }

	private void Start () {

	}
	
	// Update is called once per frame
	protected void Update () {
		if(this.GuageSprite != null)
		{
		    if(this.GuageSprite.fillAmount != _toProgress)
		    {
		        this.GuageSprite.fillAmount += _deltaProgress;
                // The overshoot clamp makes the fill exactly equal to the target, which stops
                // further steps on later frames.
                if (_isForward && this.GuageSprite.fillAmount > _toProgress)
		            this.GuageSprite.fillAmount = _toProgress;
		        else if (!_isForward && this.GuageSprite.fillAmount < _toProgress)
                    this.GuageSprite.fillAmount = _toProgress;
            }
		}
	}
	
	public virtual void setProgress(float toProgress,float duration=0)
	{
		if(this.GuageSprite != null)
		{
			_toProgress = toProgress;
            // A zero or negative duration jumps straight to the target.
            if (duration <= 0)
		    {
		        _deltaProgress = 0;
				this.GuageSprite.fillAmount = _toProgress;
            }
	        else if (_toProgress != this.GuageSprite.fillAmount)
	        {
	            if(_toProgress > this.GuageSprite.fillAmount)
					_isForward = true;
                else
                    _isForward = false;
	            // The step assumes 0.02 s per Update. For example, going from 0.2 to 0.8 over a
	            // duration of 1 gives 0.6 / 50 = 0.012 per frame, so the real time taken depends
	            // on the frame rate.
	            _deltaProgress = (toProgress - this.GuageSprite.fillAmount) / (duration / 0.02f);
            }
		}
	}
	
	public float getProgress() { 
		return _toProgress;
	}
}
