/*
 * Shows notices as a stack at the top left, one insertion at a time. PushCoop instantiates a
 * notice into the waiting holder and queues it. Update takes the queue head only while no
 * insertion is running. ShowNote shifts visible notices down one slot, fades the oldest when max
 * is reached, slides the new one in at the top and then destroys fully faded notices. The
 * inserting flag is the shared lock between Update and ShowNote.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class NoticeCenter : MonoBehaviour
{
    public Transform leftTop;
    public Transform waiting;
    public bool inserting;
    public AnimationCurve curve;
    [Header("- Prefabs -")]
    public GameObject prefabCoop;
    public GameObject prefabMission;
    public List<NoticeBasic> showQueue = new List<NoticeBasic>();
    public List<NoticeBasic> showing = new List<NoticeBasic>();
    public int max = 5;
    public float sec = 5f;

    private void Update()
    {
        if (inserting)
        {
            return;
        }
        if (showQueue.Count > 0)
        {
            NoticeBasic next = showQueue[0];
            showQueue.RemoveAt(0);
            inserting = true;
            StartCoroutine(ShowNote(next));
        }
    }

    public IEnumerator ShowNote(NoticeBasic note)
    {
        float dur = 0.3f;
        for (int i = 0; i < showing.Count; i++)
        {
            NoticeBasic shown = showing[i];
            if (shown.widget.alpha > 0f)
            {
                // Slot i sits at y = -60 - 130i, so each visible notice moves one slot down; slot
                // 0 goes from -60 to -190.
                float y1 = i * -130f - 60f;
                float y2 = y1 - 130f;
                StartCoroutine(MoveDownNote(shown, y1, y2, dur));
            }
        }

        // When the list is full, the entry returned by Extensions.Last starts fading after 0.255
        // seconds, over 0.5 seconds.
        if (showing.Count >= max)
        {
            Extensions.Last(showing, null).FadeOut(dur * 0.85f, 0.5f);
        }

        // Waiting 0.27 seconds lets the shift nearly finish before the new notice takes index 0.
        yield return new WaitForSeconds(dur * 0.9f);
        showing.Insert(0, note);
        note.transform.SetParent(leftTop);
        note.gameObject.SetActive(true);
        // Each new notice schedules its own fade five seconds later.
        note.FadeOut(5f, 0.5f);
        yield return StartCoroutine(MoveInNote(note, dur));

        // Faded notices are removed only here, at the end of an insertion. The index advances only
        // when nothing was removed, so no entry is skipped.
        int j = 0;
        while (j < showing.Count)
        {
            if (showing[j].widget.alpha <= 0f)
            {
                NoticeBasic faded = showing[j];
                faded.gameObject.SetActive(false);
                faded.transform.parent = null;
                Destroy(faded.gameObject);
                showing.RemoveAt(j);
            }
            else
            {
                j++;
            }
        }
        inserting = false;
    }

    public IEnumerator MoveInNote(NoticeBasic note, float dur = 0.5f)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        // Slides in horizontally at the top slot while alpha rises linearly with time; only the
        // position uses the curve.
        Vector3 from = new Vector3(-450f, -60f, 0f);
        Vector3 to = new Vector3(-20f, -60f, 0f);
        note.transform.localPosition = from;
        while (Time.time < end)
        {
            float t = Mathf.InverseLerp(start, end, Time.time);
            note.widget.alpha = t;
            t = curve.Evaluate(t);
            note.transform.localPosition = Vector3.Lerp(from, to, t);
            yield return eof;
        }
        note.transform.localPosition = to;
    }

    public IEnumerator MoveDownNote(NoticeBasic note, float y1, float y2, float dur = 0.5f)
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        float x = note.transform.localPosition.x;
        Vector3 from = new Vector3(x, y1, 0f);
        Vector3 to = new Vector3(x, y2, 0f);
        note.transform.localPosition = from;
        while (Time.time < end)
        {
            float t = Mathf.InverseLerp(start, end, Time.time);
            note.transform.localPosition = Vector3.Lerp(from, to, t);
            yield return eof;
        }
        note.transform.localPosition = to;
    }

    [ContextMenu("Test")]
    public void Test()
    {
        PushCoop("test", null);
    }

    public void PushCoop(string room, JSONNode battle)
    {
        GameObject go = Instantiate<GameObject>(prefabCoop);
        go.transform.SetParent(waiting);
        Extensions.Reset(go.transform);
        NoticeCoop notice = NGUITools.AddMissingComponent<NoticeCoop>(go);
        notice.roomId = room;
        notice.Set(battle);
        showQueue.Add(notice);
    }
}
