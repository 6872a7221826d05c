/*
 * Plays the finger tween while enabled; on disable it stops the tween and hides the sprite with
 * alpha 0.
 */
using UnityEngine;

public class GuideFinger : MonoBehaviour
{

    [SerializeField]
    private UISprite _sprite;

    [SerializeField]
    private UITweener _tweener;


    private void OnEnable()
    {
        _tweener.enabled = true;
    }

    private void OnDisable()
    {
        _tweener.enabled = false;
        _sprite.alpha = 0.0f;
    }
}
