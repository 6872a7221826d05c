/*
 * Loads a Spine prefab from an asset bundle as a child of this object and logs its animation
 * events. LoadSpine unloads any previous bundle and instantiates the first prefab found.
 * CheckSpineEvents then walks every event timeline, logging matching events and collecting their
 * string values into played without duplicates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Spine;

public class FoundSpineEvent : MonoBehaviour
{
	public string file = string.Empty;
	public AssetBundle bundle;
	public GameObject go;

	public string searchEvent = string.Empty;
	public List<string> played = new List<string> ();

	[ContextMenu ("Load")]
	public void LoadSpine ()
	{
		string filepath = Application.persistentDataPath + "/Assets/" + file;
		if (File.Exists (filepath)) {
			LoadSpine (AssetsManager.LoadBundle (filepath));
		}
	}

	public void LoadSpine (AssetBundle bundle)
	{
		if (this.bundle != null) {
			Unload ();
		}
		if (bundle != null) {
			this.bundle = bundle;
			string name = string.Empty;
			// Only the first asset name ending in .prefab is used; with none, nothing is
			// instantiated.
			foreach (var it in bundle.GetAllAssetNames()) {
				if (it.EndsWith (".prefab")) {
					name = it;
					break;
				}
			}
            
			if (!string.IsNullOrEmpty (name)) {
				var obj = bundle.LoadAsset<GameObject> (name);
				go = GameObject.Instantiate (obj);
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.transform.rotation = Quaternion.identity;
			}
			CheckSpineEvents ();
		}
	}

	[ContextMenu ("Unload")]
	public void Unload ()
	{
		if (go != null) {
			GameObject.Destroy (go);
		}
		if (bundle != null) {
			// Unload(true) also destroys objects loaded from the bundle.
			bundle.Unload (true);
		}
	}

	[ContextMenu ("Check")]
	void CheckSpineEvents ()
	{
		if (go == null) {
			return;
		}
		var player = go.GetComponentInChildren<SkeletonAnimation> ();
		if (player == null) {
			Debug.Log ("Data not found");
			return;
		}

		var anims = new List<Spine.Animation> ();
		try {
			// If reading the skeleton data throws, the list stays empty and nothing is logged.
			anims.AddRange (player.state.Data.SkeletonData.Animations);
		} catch {
		}

		foreach (var anim in anims) {
			foreach (var timeline in anim.Timelines) {
				var evtTime = timeline as EventTimeline;
				if (evtTime == null) {
					continue;
				}

				foreach (var evt in evtTime.Events) {
					// searchEvent is matched as given against the lowercased name, so an uppercase
					// filter never matches; an empty one matches every event.
					if (string.IsNullOrEmpty (searchEvent) || evt.Data.Name.ToLower ().Contains (searchEvent)) {
						var key = evt.String;
						Debug.Log (evt.Data.Name + ":" + key);
						if (!played.Contains (key)) {
							played.Add (key);
						}
					}
				}
			}
		}
	}
}
