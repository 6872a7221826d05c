/*
 * Fills a god icon from a GodBaseInfo: its texture, the sprite for its first property, and either
 * a fragment layout or a star layout. SetGodIcon chooses the layout. The fragment layout shows the
 * marker and a "xN" amount, while the star layout takes its count from the god's star data.
 * SetStar moves shown stars under the grid and hidden ones back under this object. It then asks
 * the grid to reposition, so only active stars are laid out.
 */
using UnityEngine;
using GameEngine_Pet;

public class GodIcon : MonoBehaviour
{
    public UIWidget widget;
    public UITexture icon;
    public UISprite board;
    public UISprite property;
    public UISprite fragment;
    public UILabel amount;
    public UISprite[] stars;
    public UIGrid starGrid;

    public void SetDepth(int depth)
    {
        // Assigns consecutive depths from the base: depth 10 gives widget 10, icon 11 and so on to
        // amount 15, and every star 16.
        widget.depth = depth++;
        icon.depth = depth++;
        board.depth = depth++;
        property.depth = depth++;
        fragment.depth = depth++;
        amount.depth = depth++;

        foreach (UISprite star in stars)
        {
            star.depth = depth;
        }
    }

    public void SetGodIcon(GodBaseInfo god, bool isFragment = true, int fragment = 1, bool forceShowFrag = false)
    {
        amount.gameObject.SetActive(isFragment);

        // Falls back to ANY_COLOR when the god has no properties; otherwise the first property's
        // ID is cast to BlockType.
        BlockType type = BlockType.ANY_COLOR;
        if (god.PropertyList != null && god.PropertyList.Count > 0)
        {
            type = (BlockType)god.PropertyList[0].ID;
        }

        icon.mainTexture = AssetsManager.CreateGodIconTexture(god.pet_id);
        property.spriteName = Utility.getPropertySpriteName(type);

        if (isFragment)
        {
            // The marker shows for more than one fragment, or whenever forceShowFrag is set; with
            // fragment 1 the amount label is hidden, though its text is still set.
            this.fragment.gameObject.SetActive(forceShowFrag || (fragment > 1));
            amount.gameObject.SetActive(fragment > 1);
            this.amount.text = "x" + fragment.ToString();

            SetStar(0);
        }
        else
        {
            this.fragment.gameObject.SetActive(false);

            if (god.SerialGodData != null && god.SerialGodData.starData != null && god.SerialGodData.starData.Id >= 0)
            {
                // Star IDs start at zero, so ID 2 shows three stars; missing data or a negative ID
                // shows none.
                SetStar(god.SerialGodData.starData.Id + 1);
            }
            else
            {
                SetStar(0);
            }
        }
    }

    public void SetStar(int count)
    {
        // A count above the array length is capped at the length, and a count of zero or less
        // hides every star.
        for (int i = 0; i < stars.Length && i < count; i++)
        {
            stars[i].gameObject.SetActive(true);
            stars[i].transform.parent = starGrid.transform;
        }
        for (int i = count; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(false);
            stars[i].transform.parent = transform;
        }
        starGrid.repositionNow = true;
    }
}
