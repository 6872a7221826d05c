/*
 * Shows three ProgressionDetail pages for the previous, current and next progression level, and
 * slides between them. SetData keeps the JSON node, starts at the player's progressionLevel, shows
 * the dots and fills all three pages. The move buttons start AreaMoveTo, which slides swapArea by
 * 640 units over 0.3 seconds. It then commits the new level, rotates the three page references so
 * the page now in view becomes current, and refills them. Levels wrap based on the keys of
 * dict_ProgressionRankSetting.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;


/// <summary>
/// 進程系統，顯示細項
/// </summary>
public class ProgressionDetailPopupPage : PopupPageContainer
{
    public UIPanel swapArea;

    public ProgressionDetail currentProgressionDetail;
    public ProgressionDetail preProgressionDetail;
    public ProgressionDetail nextProgressionDetail;
    public UISprite preLabel;
    public UISprite nextLabel;
    public UISprite preIcon;
    public UISprite nextIcon;

    public UIGrid pointGrid;
    public UISprite[] points;

    public UIButton btn_preTeam;
    public UIButton btn_nextTeam;

    public Coroutine coSwap = null;
    public int currentIndex = 0;

    /// <summary>
    /// Stored by SetData and handed unchanged to every page on each refresh.
    /// </summary>
    private SimpleJSON.JSONNode _progressionNode;

    protected void Update()
    {
    }

    public override void OnClose()
    {
        // The cancel sound plays before the base class closes the page.
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }

    public void SetData(SimpleJSON.JSONNode progressionNode)
    {
        _progressionNode = progressionNode;
        currentIndex = MainGameController.RunningGame.playerInfo.progressionLevel;

        for (int i = 0; i < points.Length; i++)
        {
            // Dots 0 through the rank setting count are shown and put in the grid, and the rest
            // are parked under the page so Reposition skips them. With 5 settings, dots 0 to 5
            // show.
            points[i].gameObject.SetActive(i <= ServerSettingManager.SharedManager.dict_ProgressionRankSetting.Count);
            
            if (i <= ServerSettingManager.SharedManager.dict_ProgressionRankSetting.Count)
            {
                points[i].transform.parent = pointGrid.transform;
            }
            else
            {
                points[i].transform.parent = this.transform;
            }
        }

        pointGrid.Reposition();

        UpdateCurrentDetail(currentIndex);
    }

    public void UpdateCurrentDetail(int currentIndex)
    {
        currentProgressionDetail.SetData(_progressionNode, currentIndex);
        // Neighbours are computed with getOnly true, so currentIndex doesn't change while the
        // pages are filled.
        preProgressionDetail.SetData(_progressionNode, GetPreIndex(currentIndex, true) );
        nextProgressionDetail.SetData(_progressionNode, GetNextIndex(currentIndex, true) );

        int preIndex = GetPreIndex(currentIndex, true);
        int nextIndex = GetNextIndex(currentIndex, true);

        // The side arrows show the neighbour levels' icon and name sprites; for example, level 2
        // uses VIP_Icon_2 and VIP_Icon_2B.
        preIcon.spriteName = "VIP_Icon_" + preIndex;
        nextIcon.spriteName = "VIP_Icon_" + nextIndex;
        preLabel.spriteName = "VIP_Icon_" + preIndex + "B";
        nextLabel.spriteName = "VIP_Icon_" + nextIndex + "B";

        UpdatePoints(currentIndex);
    }

    public void UpdatePoints(int currentIndex)
    {
        for (int i = 0; i < points.Length; i++)
        {
            // Dot i lights when the level is i+1.
            points[i].spriteName = (i + 1) == currentIndex ? "Dot_On" : "Dot_Off";
        }
    }

    /// <summary>
    /// 重置面板位置
    /// </summary>
    /// <param name="isNext"></param>
    public void ResetPosition(bool isNext)
    {
        var tmpPointer = currentProgressionDetail;
        var tmpPre = preProgressionDetail;
        var tmpNext = nextProgressionDetail;

        // On next, the page that slid in from +640 becomes current, the old current moves to the
        // left slot, and the old previous page is reused on the right. Back mirrors this. All
        // three then go to their slots while swapArea returns to 0, so nothing visibly jumps.
        if (isNext)
        {
            currentProgressionDetail = tmpNext;
            preProgressionDetail = tmpPointer;
            nextProgressionDetail = tmpPre;
        }
        else
        {
            currentProgressionDetail = tmpPre;
            preProgressionDetail = tmpNext;
            nextProgressionDetail = tmpPointer;
        }

        currentProgressionDetail.transform.localPosition = new Vector3(0, 34, 0);
        preProgressionDetail.transform.localPosition = new Vector3(-640, 34, 0);
        nextProgressionDetail.transform.localPosition = new Vector3(640, 34, 0);

        swapArea.transform.localPosition = Vector3.zero;
    }


    public int GetPreIndex(int currentIndex, bool getOnly = false)
    {
        currentIndex--;
        if (currentIndex < 1)
        {
            // Below 1 the level wraps to the value LastKey() returns for the rank setting
            // dictionary.
            currentIndex = ServerSettingManager.SharedManager.dict_ProgressionRankSetting.LastKey();
        }

        if (!getOnly) this.currentIndex = currentIndex;
        return currentIndex;
    }

    public int GetNextIndex(int currentIndex, bool getOnly = false)
    {
        currentIndex++;
        // The level wraps to 1 when the next level has no rank setting: with keys 1 to 5, level 5
        // goes to 1. A gap in the keys would also send it back to 1.
        if (!ServerSettingManager.SharedManager.dict_ProgressionRankSetting.ContainsKey(currentIndex))
        {
            currentIndex = 1;
        }

        if (!getOnly) this.currentIndex = currentIndex;
        return currentIndex;
    }


    public void moveToPreTeam()
    {
        // Moving the area right by 640 brings the previous page, parked at -640, into view.
        coSwap = StartCoroutine(AreaMoveTo(0, 640, -1));
    }

    public void moveToNextTeam()
    {
        coSwap = StartCoroutine(AreaMoveTo(0, -640, 1));
    }

    private IEnumerator AreaMoveTo(float from, float to, int which)
    {
        // 暫時關閉交換按鈕
        btn_preTeam.GetComponent<BoxCollider>().enabled = false;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = false;

        var eof = new WaitForEndOfFrame();

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_changeTeam);

        // The slide resumes from swapArea's current x: p is its fraction between from and to, and
        // tm is the matching time out of 0.3 s. Each frame adds real elapsed time; at 0.15 s, a
        // next move sits at x -320.
        var p = Mathf.InverseLerp(from, to, swapArea.transform.localPosition.x);
        var tm = Mathf.Clamp01(Mathf.Lerp(0f, 0.3f, p));
        var last = Time.time;
        while (p.CompareTo(1f) < 0)
        {
            yield return eof;
            tm += Time.time - last;
            last = Time.time;
            p = Mathf.Clamp01(Mathf.InverseLerp(0f, 0.3f, tm));
            var x = Mathf.Lerp(from, to, p);
            swapArea.transform.localPosition = new Vector3(x, 0, 0);
        }

        swapArea.transform.localPosition = new Vector3(to, 0, 0);

        yield return eof;

        if (which == 1)
        {
            // With getOnly false, this call also stores the new level in the field.
            currentIndex = GetNextIndex(currentIndex);
        }
        else if (which == -1)
        {
            currentIndex = GetPreIndex(currentIndex);
        }
        
        // 重置位置
        ResetPosition(which == 1);

        // 重置文字
        UpdateCurrentDetail(currentIndex);

        yield return eof;

        // 恢復交換按鈕
        btn_preTeam.GetComponent<BoxCollider>().enabled = true;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
        coSwap = null;
    }
}
