/*
 * Base for login-scene popups: Show fades and scales the object in, and Hide reverses both tweens,
 * then restores the login manager's buttons and sets its reset object from foundAccount. Cancel
 * plays a back sound and runs Hide as a coroutine.
 */
using System.Collections;
using UnityEngine;

public abstract class LandingPopup : MonoBehaviour
{
	public LoginManager login;
    #region
    public TweenAlpha tweenAlpha;
    public TweenScale tweenScale;
    #endregion

    public virtual void Show ()
    {
        gameObject.SetActive (true);
        if ( tweenAlpha == null )
            tweenAlpha = TweenAlpha.BeginFrom(gameObject, 0.18f, 0);
        else
            tweenAlpha.PlayForward();

        // The tweens are created on the first Show and replayed after that, so the show sound
        // plays only on that first call.
        if ( tweenScale == null ) 
        {
            SoundManger.PlaySound (SoundManger.SoundEffectType.popup_show_normal);
            tweenScale = TweenScale.BeginFrom(gameObject, 0.18f, new Vector3(0, 0, 0));
        }
        else
            tweenScale.PlayForward();
    }

    public virtual IEnumerator Hide ()
    {
        SoundManger.PlaySound (SoundManger.SoundEffectType.popup_close);
        tweenAlpha.PlayReverse();
        tweenScale.PlayReverse();
        yield return new WaitForSeconds(0.2f);
        login.clickedLogin = false;
		login.LoginButtons.SetActive (true);
		login.ResetObj.SetActive (login.foundAccount);
    }

    public virtual void OnClick_Cancel ()
    {
        SoundManger.PlaySound (SoundManger.SoundEffectType.btn_back);
        StartCoroutine(Hide());
    }
}
