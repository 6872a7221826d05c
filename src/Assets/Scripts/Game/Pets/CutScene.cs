using System.Collections;
using UnityEngine;
using GameEngine_Pet;

// the full-screen cut-in shown before a player pet's skill; calls back when it has played
public class CutScene : MonoBehaviour
{
	public UILabel petName;
	public float duration = 1.2f;

	public void Play(PetSerializedData_v2 pet, Spine.AnimationState.EventDelegate onEvent, Spine.AnimationState.StartEndDelegate onEnd)
	{
		gameObject.SetActive(true);
		if (petName != null && pet != null) petName.text = pet.Name;
		StartCoroutine(Playing(onEnd));
	}

	IEnumerator Playing(Spine.AnimationState.StartEndDelegate onEnd)
	{
		yield return new WaitForSeconds(duration);
		if (onEnd != null) onEnd(null, 0);
		gameObject.SetActive(false);
	}
}
