/*
 * Shows the active raid buffs as a detail strip that slides in, stays open while the player
 * scrolls, and slides back out. ShowBoostDetail creates one icon per unexpired buff and starts
 * SlideDetail. SlideDetail slides the group up and keeps it open until the scroll bar has been
 * still for three seconds. It then slides the group down and destroys the icons. ScrollTo animates
 * the scroll bar for both that coroutine and the left and right buttons, and only one scroll
 * animation runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaidUIBuffsView : MonoBehaviour
{
    public RaidUI ui;
    public UIWidget groupBuffs;
    public UIScrollView view;
    public UIScrollBar scroll;
    public UIButton btnLeft;
    public UIButton btnRight;
    public UIGrid simple;
    public UIGrid detail;

    public bool isShowDetail;
    private Coroutine coDetail;
    private Coroutine coScroll;

    #region INTERFACE

    public void ShowBoostDetail(Dictionary<string, RaidBuff> buffs)
    {
        // isShowDetail blocks a second call while the strip is showing. An empty dictionary shows
        // nothing.
        if (!isShowDetail && buffs.Count > 0)
        {
            isShowDetail = true;
            long now = GameTime.UnixTime();
            foreach (KeyValuePair<string, RaidBuff> item in buffs)
            {
                RaidBuff buff = item.Value;
                // Null entries and buffs whose endTime is not later than the current Unix time are
                // skipped.
                if (buff != null && buff.endTime > now)
                {
                    CreateIcon(buff);
                }
            }
            // Asks the grid to lay out the newly added icons.
            detail.repositionNow = true;
            coDetail = StartCoroutine(SlideDetail());
        }
    }

    private void CreateIcon(RaidBuff buff)
    {
        GameObject go = Instantiate(ui.prefabBuffIcon) as GameObject;
        go.transform.parent = detail.transform;
        go.transform.Reset();
        RaidBuffIcon icon = go.GetComponent<RaidBuffIcon>();
        icon.Set(buff);
    }

    private IEnumerator SlideDetail()
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        yield return StartCoroutine(Slide(0f, 80f));
        ScrollTo(0f);
        float last = Time.time;
        float bar = scroll.value;
        // Each frame compares the bar value with the last seen value. Any change restarts the
        // three-second idle timer, so the strip stays open while the user scrolls.
        while ((Time.time - last) < 3f)
        {
            if (scroll.value != bar)
            {
                last = Time.time;
                bar = scroll.value;
            }
            yield return eof;
        }
        ScrollTo(0f);
        yield return StartCoroutine(Slide(80f, 0f));
        // The icons are destroyed and the flag is cleared only after the slide out, so the next
        // ShowBoostDetail starts from an empty grid.
        Utility.DestroyChildren(detail.transform);
        coDetail = null;
        isShowDetail = false;
    }

    private IEnumerator Slide(float from, float to)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        // x stays fixed at -200 while y moves. The group jumps to from before the first frame.
        groupBuffs.transform.localPosition = new Vector3(-200, from, 0f);
        float s = Time.time;
        float e = s + 0.3f;
        while (Time.time < e)
        {
            // t is the fraction of the 0.3 seconds that has passed. The assignment after the loop
            // lands exactly on to, even if the last frame stopped short.
            float t = Mathf.InverseLerp(s, e, Time.time);
            float y = Mathf.Lerp(from, to, t);
            groupBuffs.transform.localPosition = new Vector3(-200, y, 0f);
            yield return eof;
        }
        groupBuffs.transform.localPosition = new Vector3(-200, to, 0f);
    }

    public void ScrollTo(float to)
    {
        // Stops any running scroll so two animations don't fight over the bar value.
        if (coScroll != null) { StopCoroutine(coScroll); }
        coScroll = StartCoroutine(Scroll(to));
    }

    private IEnumerator Scroll(float to)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float from = scroll.value;
        float s = Time.time;
        // The duration is 0.3 times the distance, clamped to between 0.2 and 0.3 seconds. A 0.1
        // step gives 0.03, raised to 0.2; a full jump of 1 gives 0.3.
        float e = s + Mathf.Clamp(Mathf.Abs(to - from) * 0.3f, 0.2f, 0.3f);
        while (Time.time < e)
        {
            float t = Mathf.InverseLerp(s, e, Time.time);
            scroll.value = Mathf.Lerp(from, to, t);
            yield return eof;
        }
        scroll.value = to;
        coScroll = null;
    }

    #endregion

    #region ACTION

    public void OnClick_Left()
    {
        // Steps of 0.1 in scroll-bar units. The target is not clamped here.
        ScrollTo(scroll.value - 0.1f);
    }

    public void OnClick_Right()
    {
        ScrollTo(scroll.value + 0.1f);
    }

    #endregion
}
