/*
 * Builds extra objects for banners. For PetAnimation it creates a fixed-size widget under the
 * given parent and returns it at once, while a coroutine loads the pet prefab from an asset bundle
 * and fills that widget later. The loaded Spine skeleton starts looping Idle, and its events go to
 * Event, which plays sounds and returns to Idle after an attack. PetSpine holds the pet loaded
 * most recently, so Event acts on that one.
 */
using UnityEngine;
using System.Collections;
using Spine;

public class BannerAddonLoader : MonoBehaviour {
	private const int PET_ANIMATION_WIDGET_SIZE = 150;
	protected Pet PetSpine;
	/// <summary>
	/// Returns null for every add-on type except PetAnimation, and data must then be a string pet
	/// ID because it is cast directly.
	/// </summary>
	public GameObject LoadAddon(BannerData.EAddon type, object data, Transform parentTran){
		GameObject returnObj = null;
		switch(type)
		{
		case BannerData.EAddon.PetAnimation:
			returnObj = new GameObject ("animationContainer");
			UIWidget holder;
			returnObj.AddComponent<UIWidget> ();
			returnObj.transform.parent = parentTran;
			returnObj.transform.localPosition = new Vector3 (10, 10);
			returnObj.transform.localScale = Vector3.one;
			holder = returnObj.GetComponent<UIWidget> ();
			holder.width = PET_ANIMATION_WIDGET_SIZE;
			holder.height = PET_ANIMATION_WIDGET_SIZE;

			// The container is returned before the pet exists, and the coroutine only runs while
			// this MonoBehaviour is active.
			StartCoroutine (createPetPanelInBackground ((string)data, holder));
			break;
		}

		return returnObj;
	}

	protected virtual IEnumerator createPetPanelInBackground(string petID, UIWidget container, int starLevel = -1)
	{
		string prefabName = petID;
		
		// If no bundle is found, the coroutine ends and the container stays empty.
		AssetBundle assetBundle = AssetsManager.LoadPetBundleWithSkeletonId (prefabName);
		if (assetBundle != null) {
			// For example, pet ID "Wolf" gives the asset path "petwolf.prefab".
			string path = "pet" + prefabName.ToLower() + ".prefab";
			
			AssetBundleRequest request = assetBundle.LoadAssetAsync (path, typeof(GameObject));
			yield return request;
			
			GameObject obj = (GameObject)GameObject.Instantiate (request.asset);
			
			obj.transform.parent = container.gameObject.transform;
			obj.transform.localPosition = Vector3.zero;
			// A negative X scale mirrors the pet horizontally.
			obj.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
			obj.SetActive (true);
			
			PetPanel panel = obj.AddComponent<PetPanel> ();
			panel._petObject = obj.transform.FindChild("PetBody").gameObject;
			Pet pet = panel._petObject.AddComponent<Pet> ();
			pet.gameObject.SetActive(false);
			panel._petObject.SetActive (true);
			
			Transform skeletonTrans = panel._petObject.transform.FindChild ("SkeletonAnimation");
			if (skeletonTrans != null) {
				SkeletonAnimation sAnimation = skeletonTrans.GetComponent<SkeletonAnimation> ();
				// The skin name is "Pet" plus the ID, with "_" and the star level added unless the
				// level is -1, which is the default when called from LoadAddon. Star level 3 gives
				// "PetWolf_3".
				sAnimation.Skeleton.SetSkin ("Pet" + prefabName + ((starLevel == -1) ? string.Empty : "_" + starLevel));
				
				pet.SkeletonAnim = sAnimation;			
				sAnimation.state.AddAnimation (0, "Idle", true, 0);
				
				sAnimation.gameObject.GetComponent<MeshRenderer> ().sortingOrder = 5;

				PetSpine = pet;
				PetSpine.IsPreviewMode = true;
				PetSpine.SkeletonAnim.state.Event += new Spine.AnimationState.EventDelegate(this.Event);

				// For the pet ID "Null", the container's UIEventTrigger click handlers are
				// cleared.
				if(petID.Equals("Null"))
				{
					UIEventTrigger trigger = container.GetComponent<UIEventTrigger>();
					trigger.onClick.Clear();
				}

			}
			
			panel.setIsPlayer (true);
		}
	}


	/// <summary>
	/// PlaySound plays the event's string, AttackEnd puts track 0 back to looping Idle, and names
	/// containing Walk or Idle do nothing.
	/// </summary>
	private void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		string name = e.Data.Name;
		
		if (name.Contains ("Walk") || name.Contains ("Idle")) {
			
		} else if(name == "PlaySound") {
			
			SoundManger.PlaySound(e.String);
			
		} else if(name == "AttackEnd") {
			
			
			PetSpine.SkeletonAnim.state.SetAnimation (0, "Idle", true);
			
		}
	}
}
