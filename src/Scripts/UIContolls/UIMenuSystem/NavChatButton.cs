/*
 * Chat button that slides sideways between fixed in and out points at an upper and a lower height.
 * SetDock seeds posA and posB only while they are still zero and records whether the button sits
 * at the screen bottom.
 */
using UnityEngine;

public class NavChatButton : NavTweenSlide
{
    public UIWidget widget;

    public override void SetDock(bool onBottom = false)
    {
        Transform bottomCenter = MainSceneController.Instance.ScreenAnchor.BottomRight.transform;
        Vector3 original = transform.position;
        posUpIn = new Vector3(435f, -428f, 0);
        posUpOut = new Vector3(320f, -428f, 0);
        posDnIn = new Vector3(435, -533, 0);
        posDnOut = new Vector3(320f, -533, 0);
        transform.position = original;

        if (posA == Vector3.zero)
            posA = posUpIn;

        if (posB == Vector3.zero)
            posB = posUpOut;

        isOnScreenBottom = onBottom;
    }
}
