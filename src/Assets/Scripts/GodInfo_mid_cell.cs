/*
 * Drives one god cell: a border showing whether the cell accepts clicks, a stage label with a
 * tinted cover showing the cell's role, and banner, property and fill sprites. Those sprites are
 * filled either from a GodSerializedData record or from random demo values. Setting Active swaps
 * the border sprites and gates clicked, which forwards to CellCkicked; setting MyCellMode rewrites
 * the stage label.
 */
using UnityEngine;

public class GodInfo_mid_cell : MonoBehaviour
{
    public UILabel lb_name;
    public UISprite boundSprite;
    public UI2DSprite bannerBGSprite;

    public UISprite propertySprite;
    public UISprite breakthroughLimitSprite;
    public UISprite breakthroughTimeSprite;
    public UISprite raritySprite;
    public UISprite religionSprite;

    [SerializeField]
    protected UI2DSprite stageCover;

    [SerializeField]
    protected UILabel lb_stage;

	//	MARK: - Delegate
    public delegate void CellClickedDelegate(GodInfo_mid_cell cell);
    /// <summary>
    /// Called by clicked only while Active was last set to true, which is the starting state.
    /// </summary>
    public CellClickedDelegate CellCkicked;

    public enum CellMode {
        non,
        mainGod,
        R1God,
        R2God,
        Selected
    }

    protected CellMode myMode;
    
    protected GameEngine_Pet.GodSerializedData godData = null;

    /// <summary>
    /// Starts true; the Active setter is its only writer, and the property has no getter.
    /// </summary>
    protected bool active = true;

    public bool Active {
        set {
            boundSprite.spriteName = (value)? "God_Border_Gold":"God_Border_Silver";
            breakthroughLimitSprite.spriteName = (value)? "God_Border_Crystal4_Gold":"God_Border_Crystal4_Silver";
            this.active = value;
        }
    }

    public CellMode MyCellMode {
        get {
            return myMode;
        }
        set {
            this.myMode = value;

            string red = "[FF0000]";
            string green = "[00FF16]";
            string gray = "[C4C4C4]";

            // Label and cover are made visible on every set, so any later mode undoes the hiding
            // done by non.
            lb_stage.alpha = 1.0f;
            stageCover.alpha = 0.6f;

            if (this.godData != null) {
                Utility.Trace("God cell[ID "+this.godData.pet_id+". "+ this.godData.Name + "] - Try to change to CellMode:" + value.ToString());
            }

            switch (value) {
                case CellMode.non:
                    // non only hides the label and cover; the previous text stays underneath.
                    lb_stage.alpha = 0.0f;
                    stageCover.alpha = 0.0f;
                    break;
                case CellMode.mainGod:
                    // Text uses NGUI color codes closed by [-]: red for the main god, green for
                    // both resonance slots, gray for Selected.
                    lb_stage.text = red+"主界王神[-]";
                    break;
                case CellMode.R1God:
                    lb_stage.text = green+"共嗚界王神1[-]";
                    break;
                case CellMode.R2God:
                    lb_stage.text = green+"共嗚界王神2[-]";
                    break;
                case CellMode.Selected:
                    lb_stage.text = gray+ "已選擇[-]";
                    break;
            }
        }
    }

    public GameEngine_Pet.GodSerializedData GodData {
        get{
            return this.godData;
        }
    }

	// MARK: - Cycle Method
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    private string starBoardString(int level, int limit) {
        // Builds NGUI subscript markup; level 30 with limit 40 gives 30[sub]/40[/sub].
        return string.Format ("{0}[sub]/{1}[/sub]", level, limit);
    }

	// MARK: - Public Method
    public void clicked() {
        if (active && CellCkicked != null)
            CellCkicked.Invoke(this);
    }

    /// <summary>
    /// godData must not be null. One property sets property_&lt;ID&gt;, several leave the sprite
    /// unchanged, and none hides it with alpha 0.
    /// </summary>
    public void importGodData(GameEngine_Pet.GodSerializedData godData) {
        this.godData = godData;

        lb_name.text = godData.Name;

        if (godData.PropertyList.Count == 1)
            propertySprite.spriteName = ("property_" + godData.PropertyList[0].ID);
        else if (godData.PropertyList.Count > 1)
        {

        }
        else
            propertySprite.alpha = 0;

        var sprite = AssetsManager.CreateGodBannerSpriteWithPetId(godData.pet_id);

        // If no banner sprite is found for this pet id, the previous background stays.
        if (sprite != null)
            bannerBGSprite.sprite2D = sprite;

        breakthroughTimeSprite.fillAmount = 0.0f;
        religionSprite.fillAmount = 0.0f;
    }

    public void importDemoCell(string bannerPath, string godName) {

        // Demo cells get the silver border and ignore clicks.
        this.Active = false;

        var bg = Resources.Load(bannerPath) as Texture2D;

        if (bg != null)
            bannerBGSprite.sprite2D = Sprite.Create(bg, new Rect(0f, 0f, bg.width, bg.height), new Vector2(0.5f, 0.5f), 1f);
        else
            Utility.Trace(name + "-------------------- Error Sprite: " + bannerPath);

        // Integer Random.Range excludes its upper bound, giving property_1 to property_6,
        // petRarity_3 to petRarity_5, and a limit fill of 2/4 or 3/4.
        propertySprite.spriteName = "property_" + Random.Range(1, 7).ToString();
        raritySprite.spriteName = "petRarity_" + Random.Range(3, 6).ToString();

        breakthroughLimitSprite.fillAmount = Random.Range(2, 4) / 4.0f;
        breakthroughTimeSprite.fillAmount = 0.0f;
        religionSprite.fillAmount = 0.0f;
        this.lb_name.text = godName;
    }
}
