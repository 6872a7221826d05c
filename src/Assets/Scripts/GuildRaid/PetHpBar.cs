/*
 * Shows a pet's HP as a fill ratio clamped to 0..1, a whole percentage, and the sprite for its
 * display rune.
 */
using UnityEngine;

public class PetHpBar : MonoBehaviour {

    public UISprite elementSprite;
    public UISprite hpBar;
    public UILabel hpLabel;

    public void Setup(Pet pet)
    {
        // Both HP values are cast to int before the float division, so 350 of 1000 gives 0.35 and
        // shows "35%".
        var fillAmount = Mathf.Clamp01((int)pet.PetData.CurrentHP / (float)(int)pet.PetData.FullHP);
        hpBar.fillAmount = fillAmount;
        hpLabel.text = Mathf.RoundToInt(fillAmount * 100).ToString() + "%";
        elementSprite.spriteName = pet.selectPetPropertySpriteName(pet.displayRune);
    }
}
