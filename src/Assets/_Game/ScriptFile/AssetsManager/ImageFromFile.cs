/*
 * Loads a texture from a path through AssetsManager and pushes it to whichever of the assigned
 * UITexture, UI2DSprite and material are set. Awake loads only when awakeLoad is on and an
 * assigned target still lacks its image. LoadTex reads the file again only when the path changed
 * or no texture is held. Unload clears every target and destroys the held texture and sprite. The
 * loaded string records the path now held and backs HasImage.
 */
using UnityEngine;

public class ImageFromFile : MonoBehaviour {
	
	[Header("UI Selector")]
	public UITexture ui1;
	public UI2DSprite ui2;
	public Material mat;
	
	public Texture2D tex;
	
	[Header("Image")]
	public string filePath = string.Empty;
	public TextureWrapMode wrap = TextureWrapMode.Clamp;
	public FilterMode filter = FilterMode.Bilinear;
	public int aniso = 4;
	public bool awakeLoad = true;
	public bool destoryUnload = true;

	public bool resizeBytexture;

	[Header("UV")]
	public float u;
	public float v;
	public float w = 1;
	public float h = 1;
	
	string loaded = string.Empty;

	public bool HasImage {
		get {
			return !string.IsNullOrEmpty(loaded);
		}
	}
	
	void OnDestroy() {
		if(!destoryUnload)
			return;
		Unload();
	}
	
	void Awake ()
	{
		if(!awakeLoad)
			return;

		if(ui1 != null && ui1.mainTexture == null || 
		   ui2 != null && ui2.sprite2D == null ||
		   mat != null && mat.mainTexture == null) {
			LoadTex();
		}
	}
	
	[ContextMenu("Unload")]
	public void Unload() {

		if(ui1 != null)
			ui1.mainTexture = null;
		if(ui2 != null && ui2.sprite2D != null)
			Destroy(ui2.sprite2D);
		if(mat != null)
			mat.mainTexture = null;
		if(tex != null) {
			// The field is cleared before DestroyImmediate, so tex never points at a destroyed
			// texture.
			Texture2D t = tex;
			tex = null;
			DestroyImmediate(t);
		}
		loaded = string.Empty;
	}
	
	[ContextMenu("Load")]
	public void LoadTex() {
		if(!string.IsNullOrEmpty(filePath)) {
			// The same path with a live texture skips the file read, but the targets below are
			// still refreshed.
			if(!loaded.Equals(filePath) || tex == null) {
				Texture2D t = AssetsManager.CreateTextureFromDocumentPath(filePath, wrap, filter, aniso);
				if(t != null) {
					// Unload runs only after a successful read, so a failed load keeps the old
					// image. Unload also resets loaded, which is set again just below.
					Unload();
					// A result of exactly 8 by 8 pixels is dropped, so tex stays null while loaded
					// still records the path.
					if(t.width == 8 && t.height == 8)
						t = null;
					tex = t;
					loaded = filePath;
				}
			}
		}
		
		if(ui1 != null) {
			ui1.mainTexture = tex;
			ui1.uvRect = new Rect(u, v, w, h);
			if(resizeBytexture && tex != null)
			{
				ui1.width = tex.width;
				ui1.height = tex.height;
			}
		}
		
		if(ui2 != null) {
			ui2.sprite2D = AssetsManager.CreateSpriteFromTexture(tex);
		}
		
		if(mat != null) {
			mat.mainTexture = tex;
		}
	}
	
	public void LoadTex(string path) {
		if(!loaded.Equals(path)) {
			filePath = path;
			LoadTex();
		}
	}
	
	public float GetAspectRatio() {
		if(tex == null)
			return 1;
		// For example, a 1024 by 512 texture gives 2.
		return (float)tex.width / (float)tex.height;
	}
}
