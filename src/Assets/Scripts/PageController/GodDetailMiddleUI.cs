/*
 * Middle section of a god detail page, holding references to the detail page and the rarity
 * sprite.
 */
using UnityEngine;

public class GodDetailMiddleUI : DetailMiddleUI
{
    public GodDetailPage_v2 detail;

    [HeaderAttribute("- UI -")]
    public UISprite rare;

    /***
     Functions
     ***/
    public void Set(GameEngine_Pet.GodBaseInfo god)
    {
    }
}
