using UnityEngine;

// A part of the story screen that effects can ride.
public abstract class StoryElement : MonoBehaviour
{
    public abstract StoryTween.Target element { get; }

    // Copies the effect prefab in the element's place and puts the element under it, so that the effect carries it.
    public virtual StoryTween RideEffect(GameObject prefab)
    {
        GameObject effect = NGUITools.AddChild(transform.parent != null ? transform.parent.gameObject : null, prefab);
        effect.transform.localPosition = transform.localPosition;
        transform.SetParent(effect.transform, false);
        transform.localPosition = Vector3.zero;
        return effect.GetComponent<StoryTween>();
    }
}
