// Stands in for spine-unity's SkeletonRenderer and SkeletonAnimation (global namespace, as the old runtime had them): nothing drawn; Update runs the AnimationState.
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
    public Spine.Skeleton skeleton = new Spine.Skeleton();
    public Spine.Skeleton Skeleton => skeleton;

    // Spine's renderer requires a MeshRenderer on its object.
    protected virtual void Awake() { if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
}

public class SkeletonAnimation : SkeletonRenderer
{
    public Spine.AnimationState state = new Spine.AnimationState();
    public float timeScale = 1f;
    // The animation a view gives the object, played when it wakes.
    [SerializeField] string _animationName;
    public bool loop;

    public string AnimationName
    {
        get { return state.GetCurrent(0)?.Animation.Name; }
        set { state.SetAnimation(0, value, loop); }
    }

    protected override void Awake()
    {
        base.Awake();
        if (!string.IsNullOrEmpty(_animationName)) AnimationName = _animationName;
    }

    void Update() { state.Update(Time.deltaTime * timeScale); }

    public void Reset()
    {
        skeleton = new Spine.Skeleton();
        state = new Spine.AnimationState();
        if (!string.IsNullOrEmpty(_animationName)) AnimationName = _animationName;
    }
}
