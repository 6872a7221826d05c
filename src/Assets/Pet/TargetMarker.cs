/*
 * Keeps a marker over a pet. Every frame it copies the pet's position, pushes the marker 50 units
 * back on local z, and shows it only in the listed game states and outside god cut scenes. On, Off
 * and Toggle switch the marker, and SetOrder shows its 1-based order number.
 */
using UnityEngine;

public class TargetMarker : MonoBehaviour
{
    public CoreGameSystem core;
    public Pet pet;
    public UIWidget widget;
    public UILabel uiOrder;

    /// <summary>
    /// 顯示順序
    /// </summary>
    public int order;

    void Update()
    {
		bool opacity = true;
		opacity &= !core.godCutScene;
		opacity &= core._gameState == GameState.GAME_PLAYING || 
					core._gameState == GameState.GAME_DESTROYING_BLOCK ||
					core._gameState == GameState.GAME_SELECTING_SKILL ||
					core._gameState == GameState.GAME_SELECT_BLOCK ||
					core._gameState == GameState.GAME_SWAP_BLOCK;
        widget.alpha = opacity ? 1 : 0;
        transform.position = pet.transform.position;
        transform.localPosition += new Vector3(0, 0, -50);
    }

    /// <summary>
    /// 切換
    /// </summary>
    /// <returns>要開</returns>
    public bool Toggle()
    {
        // Whether the object is active in the hierarchy decides the direction; the return value
        // tells whether the marker ended up on.
        var switch_on = !gameObject.activeInHierarchy;
        if (switch_on)
        {
			switch_on = On();
        }
        else
        {
            switch_on = Off();
        }
        return switch_on;
    }

    /// <summary>
    /// 開啟
    /// </summary>
    /// <returns>有無開啟</returns>
    public bool On()
    {
		if (core != null && pet != null)
		{
			gameObject.SetActive(true);
			// The order label is shown only when Config.battleMultiTargeting is set.
			uiOrder.gameObject.SetActive(Config.battleMultiTargeting);

			//set layer
			var uiLayer = LayerMask.NameToLayer("UI");
			gameObject.layer = uiLayer;
			NGUITools.SetChildLayer(transform, uiLayer);
			return true;	
		}
        return false;
    }

    public bool Off()
    {
		gameObject.SetActive(false);
        // Always returns false, in line with Toggle returning the new on state.
        return false;
    }

    /// <summary>
    /// 設定順序
    /// </summary>
    /// <param name="i"></param>
    public void SetOrder(int i)
    {
        order = i;
        // The stored order is 0-based and the label shows i + 1, so 0 displays "1".
        uiOrder.text = (i + 1).ToString();
    }
}
