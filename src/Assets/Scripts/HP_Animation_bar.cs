/*
 * Animates an HP bar with a trailing layer. GuageSprite shows the new value, MidSprite2 eases
 * toward it, and MidSprite flashes and fades to mark a drop. setProgress starts runProgress, which
 * steps every 0.01 s until MidSprite2 lands exactly on _toProgress.
 */
using UnityEngine;
using System.Collections;

public class HP_Animation_bar : AnimatedProgressBar {
    private const float deltaTime = 0.01f;
    public UISprite MidSprite2;
    public UISprite MidSprite;
	
    // Update is called once per frame
    void Update () {
        
    }

    /// <summary>
    /// Needs GuageSprite and MidSprite2. A duration of 0 or less snaps both sprites, and a timed
    /// call on an inactive object changes nothing.
    /// </summary>
    public override void setProgress(float toProgress, float duration = .3f) {
        if (GuageSprite != null && MidSprite2 != null)
        {
            _toProgress = toProgress;
            if (duration <= 0f)
            {
                GuageSprite.fillAmount = _toProgress;
                MidSprite2.fillAmount = _toProgress; // MidSprite2 for HP_Animation_bar
            }
            else if (this.gameObject.activeInHierarchy)
            {
                StartCoroutine(runProgress(duration));
            }
        }
    }

    protected IEnumerator runProgress(float duration) {
        // For a falling value the gauge drops at once and MidSprite2 trails behind; for a rising
        // value the gauge follows MidSprite2.
        if (_toProgress > MidSprite2.fillAmount) {
            _isForward = true;
            MidSprite.alpha = 0.0f;
        } else {
            GuageSprite.fillAmount = _toProgress;
            MidSprite.alpha = 0.8f;
            CommonMethod.faldInOut(MidSprite.gameObject, 0.0f, duration, 0.0f, UITweener.Style.Once, UITweener.Method.EaseOut);
            _isForward = false;
        }

        const float minSpeed = 0.3f;
        float fullEase = 2f; // full proportion converage duration, not divide, divide in calculation

        float _oldValue = MidSprite2.fillAmount;

        while (MidSprite2.fillAmount != _toProgress) {

            // Each tick moves by the total change times 0.01/duration times fullEase, which starts
            // at 2 and grows by 1.2*0.01/duration per tick. Going from 1.0 to 0.5 over 0.3 s, the
            // first step is about -0.033.
            MidSprite2.fillAmount += (_toProgress - _oldValue) * deltaTime / duration * fullEase;
            fullEase += (1.5f - minSpeed) * deltaTime / duration;

            if(_isForward) 
            {
                GuageSprite.fillAmount = MidSprite2.fillAmount;
                // Clamping on overshoot is what lets the exact-equality loop end.
                if (MidSprite2.fillAmount > _toProgress) {
                    MidSprite2.fillAmount = _toProgress;
                    GuageSprite.fillAmount = MidSprite2.fillAmount;
                }
            }
            else
            {
                if (MidSprite2.fillAmount < _toProgress) {
                    MidSprite2.fillAmount = _toProgress;
                    GuageSprite.fillAmount = MidSprite2.fillAmount;
                }
            }
            yield return new WaitForSeconds(deltaTime);
        }

        MidSprite.fillAmount = _toProgress;
        MidSprite.alpha = 0.8f;
    }
}
