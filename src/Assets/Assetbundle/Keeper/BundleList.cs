/*
 * Keeps inspector lists of NGUI atlases and fonts and offers two context-menu tools: one logs each
 * item's name next to its Utility.sha1Hashed value, and the other clears the main texture on their
 * materials.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// 手動包裝
/// </summary>
public class BundleList : MonoBehaviour {
	public List<UIAtlas> atlasList = new List<UIAtlas>();
	public List<UIFont> fontList = new List<UIFont>();

	[Header("In Editor")]
	public bool dontDownload = true;

	[ContextMenu("Print HashName")]
	public void PrintHash()
	{
		PrintHash(atlasList);
		PrintHash(fontList);
	}

	public void PrintHash<T>(List<T> list) where T : MonoBehaviour
	{
		var sb = new StringBuilder();
		foreach (var atlas in list)
		{
			if (atlas != null)
			{
				var n = atlas.name;
				var k = Utility.sha1Hashed(n);
				// The doubled braces are literal, giving lines like "{name : hash}".
				sb.AppendLine(string.Format("{{{0} : {1}}}", n, k));
			}
		}
		MonoBehaviour.print(sb.ToString());
	}

	/// <summary>
	/// 解除貼圖
	/// </summary>
	[ContextMenu("Unlink Textures")]
	public void UnlinkTextures()
	{
		foreach (var atlas in atlasList)
		{
			// Null entries and entries without a material are skipped; only the material's texture
			// reference is cleared.
			if (atlas != null && atlas.spriteMaterial != null)
			{
				atlas.spriteMaterial.mainTexture = null;
			}
		}
		foreach (var font in fontList)
		{
			if (font != null && font.material != null)
			{
				font.material.mainTexture = null;
			}
		}
	}
}
