/*
 * Compares the running player's AP with a cost: too little opens the AP purchase dialog, otherwise
 * the callback runs at once.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class CheckAPBeforeBattle : MonoBehaviour
{
	public void CheckAP (int ap, UnityAction callback = null)
	{
		// When the object is inactive no coroutine starts and the callback never runs.
		if (gameObject.activeInHierarchy) {
			StartCoroutine (Check (ap, callback));
		}
	}

	public IEnumerator Check (int ap, UnityAction callback)
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;

		System.Action callBackAction = delegate () {
			if (callback != null) {
				callback ();
			}
		};

		//Check if AP enough
		if (me.APAmount < ap) {
            Utility.showAPPurchaseDialog(ap, callBackAction, callBackAction);
		} else {
			callBackAction ();
		}

		yield break;
	}

}
