/*
 * Paged help popup that shows tutorial images. Start lists tutor_p*.png in the persistent
 * battle/explain folder, sorts the names, and shows the first image. Next and Prev move the index,
 * wrapping or clamping according to allowLoop, then call Set. Set loads a texture on demand,
 * caches it by file name, and refreshes the button states. Closing notifies core, schedules
 * destruction after 0.2 s, destroys the cached textures, unloads unused assets, and then runs the
 * base close without destroying.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class GuidePopup : PopupPageContainer
{
	public BattleMode_LinkGame core;

	public UIButton btnNext;

	public UIButton btnPrev;

	public UITexture content;

	public List<string> files = new List<string>();

	Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

	public int contentLength = 0;
	public int contentIndex = 0;
	public bool allowLoop = false;

	protected override void Start()
	{
		TitleLabel.text = "遊戲說明";

		Reorder(200);

		base.Start();

		var dir = new DirectoryInfo(Config.PersistentAssetsDirectory + "/battle/explain");
		if (dir.Exists)
		{
			var infos = dir.GetFiles("tutor_p*.png");

			files.Clear();
			foreach (var item in infos)
			{
				files.Add(item.Name);
			}

			// Names sort as text, so "tutor_p10.png" comes before "tutor_p2.png".
			files.Sort((x, y) => { return x.CompareTo(y); });

			contentLength = files.Count;

			Set(0);
		}
	}

	[ContextMenu("Next")]
	public void OnClick_Next()
	{
		// With 3 pages at index 2, Next moves to 3, which becomes 0 when looping or stays at 2
		// otherwise.
		if ((contentIndex += 1) >= contentLength)
		{
			if(allowLoop)
			{
				contentIndex = 0;
			}
			else
			{
				// Max with 0 keeps the index at 0 when there are no files.
				contentIndex = Mathf.Max(contentLength - 1, 0);
			}
		}

		Set(contentIndex);

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	[ContextMenu("Prev")]
	public void OnClick_Prev()
	{
		if ((contentIndex -= 1) < 0)
		{
			if (allowLoop)
			{
				contentIndex = contentLength - 1;
			}
			else
			{
				contentIndex = 0;
			}
		}
		
		Set(contentIndex);

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	public void Set(int index)
	{
		if(index >= 0 && index < files.Count)
		{
			var filename = files[index];

			Texture2D texture = null;

			if (cache.ContainsKey(filename))
			{
				texture = cache[filename];
			}

			if (texture == null)
			{
				var path = @"/battle/explain/" + filename;

				texture = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
			}

			if(texture != null)
			{
				Set(texture);
				cache[filename] = texture;
				// contentIndex changes here only after a successful load. Next and Prev have
				// already moved it before calling Set.
				contentIndex = index;
			}
		}

		// The button states are refreshed even when the index is out of range. With no files and
		// no looping, both buttons are disabled.
		btnNext.isEnabled = allowLoop || contentIndex < (contentLength - 1);
		btnPrev.isEnabled = allowLoop || contentIndex > 0;
	}

	public void Set(Texture2D tex)
	{
		if(tex != null)
		{
			content.mainTexture = tex;
		}
	}

	protected override IEnumerator closePopup(bool destroy = true)
	{
        core.HideGameExplain();

        Destroy(this.gameObject, 0.2f);

		foreach (var kv in cache)
		{
			if(kv.Value != null) Destroy(kv.Value);
		}
		cache.Clear();
		files.Clear();

		Resources.UnloadUnusedAssets();

        yield return new WaitForEndOfFrame();

		// false is passed because destruction of this object is already scheduled above.
		yield return StartCoroutine(base.closePopup(false));
	}
}
