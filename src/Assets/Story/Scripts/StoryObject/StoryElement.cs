using UnityEngine;

// A part of the story screen that effects can ride.
public abstract class StoryElement : MonoBehaviour
{
    public abstract StoryTween.Target element { get; }

    private Transform _home;
    private Vector3 _place;

    // Copies the effect prefab in the element's place and puts the element under it, so that the effect carries it; an
    // effect meant for another element is left (null).
    public virtual StoryTween RideEffect(GameObject prefab)
    {
        StoryTween tween = prefab.GetComponent<StoryTween>();
        if (tween == null || tween.target != element) return null;
        if (_home == null)
        {
            _home = transform.parent;
            _place = transform.localPosition;
        }
        GameObject effect = NGUITools.AddChild(transform.parent != null ? transform.parent.gameObject : null, prefab);
        effect.transform.localPosition = transform.localPosition;
        transform.SetParent(effect.transform, false);
        transform.localPosition = Vector3.zero;
        return effect.GetComponent<StoryTween>();
    }

    // Leaves the effects it rides for its own place again.
    public void Alight()
    {
        if (_home == null) return;
        transform.SetParent(_home, false);
        transform.localPosition = _place;
        _home = null;
    }
}
