// Stand-in for NGUI's UIBasicSprite, UISprite, UI2DSprite, UITexture, UIAtlas, UISpriteData and UIFont: widgets that name their art; atlases and fonts are blank objects with names.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    /// <summary>
    /// NGUI's Type also has Sliced, Tiled and Advanced, so Filled is 1 here but 3 there, and NGUI's
    /// Flip also has Vertically and Both.
    /// </summary>
    public enum Type { Simple, Filled }
    public enum Flip { Nothing, Horizontally }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected Flip mFlip = Flip.Nothing;
    [SerializeField] protected float mFillAmount = 1f;

    public Type type { get { return mType; } set { mType = value; MarkAsChanged(); } }
    public Flip flip { get { return mFlip; } set { mFlip = value; MarkAsChanged(); } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; MarkAsChanged(); } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; MarkAsChanged(); } }

    /// <summary>
    /// Setting the material is ignored in this stub, while NGUI's UISprite throws
    /// NotImplementedException from that setter.
    /// </summary>
    public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } set { } }

    // Takes the size the atlas gives the sprite, when the atlas lists it.
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mAtlas == null) return;
        UISpriteData data = mAtlas.GetSprite(mSpriteName);
        if (data != null && data.width > 0 && data.height > 0) SetDimensions(data.width, data.height);
    }
}

public class UI2DSprite : UIBasicSprite
{
    [SerializeField, HideInInspector] Sprite mSprite;

    public Sprite sprite2D { get { return mSprite; } set { mSprite = value; MarkAsChanged(); } }
    public override Texture mainTexture { get { return mSprite != null ? mSprite.texture : null; } set { } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mSprite != null && mSprite.textureRect.width > 0) SetDimensions(Mathf.RoundToInt(mSprite.textureRect.width), Mathf.RoundToInt(mSprite.textureRect.height));
    }
}

public class UITexture : UIBasicSprite
{
    // Left null unless a view names them, as in Unity where the game assigns them at run time.
    [SerializeField, HideInInspector] Texture mTexture;
    [SerializeField, HideInInspector] Material mMat;
    [SerializeField, HideInInspector] Shader mShader;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    // Called with the material each frame the texture is drawn.
    public UIDrawCall.OnRenderCallback onRender;

    public override Texture mainTexture { get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; } set { mTexture = value; MarkAsChanged(); } }
    public override Material material { get { return mMat; } set { mMat = value; MarkAsChanged(); } }
    public Shader shader { get { return mShader; } set { mShader = value; MarkAsChanged(); } }
    public Rect uvRect { get { return mRect; } set { mRect = value; MarkAsChanged(); } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex != null) SetDimensions(Mathf.RoundToInt(tex.width * mRect.width), Mathf.RoundToInt(tex.height * mRect.height));
    }

    void LateUpdate()
    {
        if (onRender != null && mMat != null && isVisible) onRender(mMat);
    }
}

// A sprite's entry in an atlas.
[System.Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int width, height;
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] Material material;
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

    public Material spriteMaterial { get { return material; } set { material = value; } }
    public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value ?? new List<UISpriteData>(); } }

    public UISpriteData GetSprite(string name)
    {
        foreach (UISpriteData s in mSprites) if (s != null && s.name == name) return s;
        return null;
    }
}

public class UIFont : MonoBehaviour
{
    [SerializeField] Material mMat;
    [SerializeField] UIAtlas mAtlas;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public Material material { get { return mMat != null ? mMat : mAtlas != null ? mAtlas.spriteMaterial : null; } set { mMat = value; } }
}
