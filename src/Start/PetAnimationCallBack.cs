/*
 * Splits an animation event such as "Hit,0.5" on the comma and passes the type and the damage
 * factor to the subscriber. The factor is 1 when absent, and nothing is parsed when there is no
 * subscriber.
 */
using UnityEngine;

public class PetAnimationCallBack : MonoBehaviour
{
	public delegate void OnReceviedAnimation(string animationType, float damageFactore);
	public OnReceviedAnimation onReceviedAnimation;
	public void OnPetAnimationCallBack(string animationParamter)
	{
		if(onReceviedAnimation != null)
		{
			string[] parameters = animationParamter.Split(
				new [] {','}
		                          );
			float damageFactore = 1;
			if(parameters.Length > 1)
			{
			damageFactore = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture);
			}
			onReceviedAnimation(parameters[0], damageFactore);
		}
	}
}
