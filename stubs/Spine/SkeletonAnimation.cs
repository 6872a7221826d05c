// Stands in for spine-unity's SkeletonRenderer and SkeletonAnimation (global namespace, as the old runtime had them): nothing drawn; Update runs the AnimationState
// on the skeleton data read from skeletonJSON.
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
    public Spine.Skeleton skeleton = new Spine.Skeleton();
    public Spine.Skeleton Skeleton => skeleton;
    public TextAsset skeletonJSON;

    // Spine's renderer requires a MeshRenderer on its object.
    protected virtual void Awake()
    {
        if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        Load();
    }

    protected void Load() { if (skeletonJSON != null) skeleton.data = Spine.SkeletonData.FromJson(skeletonJSON.text); }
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
        state.Data.SkeletonData = skeleton.data;
        if (!string.IsNullOrEmpty(_animationName)) AnimationName = _animationName;
    }

    void Update() { state.Update(Time.deltaTime * timeScale); }

    public void Reset()
    {
        skeleton = new Spine.Skeleton();
        Load();
        state = new Spine.AnimationState();
        state.Data.SkeletonData = skeleton.data;
        if (!string.IsNullOrEmpty(_animationName)) AnimationName = _animationName;
    }
}
