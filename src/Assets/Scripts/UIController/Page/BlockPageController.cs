using System.Collections.Generic;
using UnityEngine;

// The tutorial layer over the pages: a finger points at one widget; in Forcibly mode a blocker covers the page so that
// only the target (and the touchables given, which sit above it) can be tapped. A tap on the target calls the callback given.
public class BlockPageController : MonoBehaviour
{
    public GameObject finger;
    public GameObject blocker;
    [HideInInspector]
    public UIWidget targetObj;

    private EventDelegate.Callback _onTargetClicked;
    private bool _hideOnClick;

    public Vector3 FingerScale
    {
        get { return finger.transform.localScale; }
        set { finger.transform.localScale = value; }
    }

    public void ShowFingerOnTarget(UIWidget target, TutorialManager.TutorialMode mode = TutorialManager.TutorialMode.Freely, EventDelegate.Callback onTargetClicked = null, bool hideOnClick = true, List<GameObject> touchables = null)
    {
        Hide();
        if (target == null) return;
        targetObj = target;
        _onTargetClicked = onTargetClicked;
        _hideOnClick = hideOnClick;
        bool forcibly = mode == TutorialManager.TutorialMode.Forcibly;
        TutorialManager.DoingTutorial = forcibly;
        gameObject.SetActive(true);
        blocker.SetActive(forcibly);
        finger.SetActive(true);
        finger.transform.position = target.transform.position;
        FingerScale = Vector3.one;
        UIEventListener.Get(target.gameObject).onClick += OnTargetClicked;
    }

    public void Hide()
    {
        if (targetObj != null) UIEventListener.Get(targetObj.gameObject).onClick -= OnTargetClicked;
        targetObj = null;
        _onTargetClicked = null;
        TutorialManager.DoingTutorial = false;
        finger.SetActive(false);
        blocker.SetActive(false);
    }

    private void OnTargetClicked(GameObject go)
    {
        EventDelegate.Callback callback = _onTargetClicked;
        if (_hideOnClick) Hide();
        if (callback != null) callback();
    }
}
