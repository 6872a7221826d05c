/*
 * Coroutine that waits for the given delay, then instantiates the "Prefabs/Other/LvUp" prefab
 * under the parent, centres it, and sets its render order. It plays the skeleton's "play"
 * animation once and destroys the object after 4 seconds. It must be run with StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimationManager : MonoBehaviour 
{	
	public static IEnumerator PlayLevelUpAnimation(Transform parentT, float delay, Vector3 scale, int renderOrder = 2000)
	{
        yield return new WaitForSeconds(delay);

        GameObject _animationObj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        _animationObj.transform.parent = parentT.transform;
		// A zero scale means "use the default" of (3, 3, 1.5).
		_animationObj.transform.localScale = scale == Vector3.zero ? new Vector3(3, 3, 1.5f) : scale;
        _animationObj.transform.localPosition = Vector3.zero;

		Utility.ResetRenderOrder(_animationObj, renderOrder, true);

        var skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
        if (skeAnim != null)
        {
            skeAnim.state.SetAnimation(0, "play", false);
            // Destruction is scheduled only when a SkeletonAnimation is found in the children.
            GameObject.Destroy(_animationObj, 4);
        }
    }
}
