/*
 * An account-login popup whose Hide waits for the base fade and login-button reset to finish, then
 * clears both input fields and deactivates itself.
 */
using System.Collections;
using UnityEngine;

public class LoginAccount : LandingPopup
{
    #region
    public UIInput username;
    public UIInput passowrd;
    #endregion

    #region override
    public override IEnumerator Hide()
    {
        yield return StartCoroutine(base.Hide());
        username.value = string.Empty;
        passowrd.value = string.Empty;
        gameObject.SetActive(false);
    }
    #endregion
}
