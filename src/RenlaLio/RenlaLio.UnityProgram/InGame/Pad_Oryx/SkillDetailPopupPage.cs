/*
 * Shows three SkillDetail panels side by side for the previous, current and next star index, and
 * slides between them. SetGodData or SetPetData picks the data source, starts at the star ID plus
 * one, shows one dot per index and fills all three panels through UpdateCurrentDetail. The move
 * buttons start AreaMoveTo, which slides swapArea by 640 units. It then commits the new index,
 * rotates the three panel references so the panel now in view becomes current, and refills them.
 * Indexes run from 1 to the star limit plus one and wrap at both ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;

public class SkillDetailPopupPage : PopupPageContainer
{
    public UIPanel swapArea;

    public SkillDetail currentSkillDetail;
    public SkillDetail preSkillDetail;
    public SkillDetail nextSkillDetail;
    public UILabel preLabel;
    public UILabel nextLabel;
    public UIGrid pointGrid;
    public UISprite[] points;

    public UIButton btn_preTeam;
    public UIButton btn_nextTeam;

    /// <summary>
    /// Holds the running swap coroutine; it is set back to null when the swap finishes.
    /// </summary>
    public Coroutine coSwap = null;
    public int currentIndex = 0;
    
    private GodSerializedData _godData;
    private PetSerializedData_v2 _petData;
    /// <summary>
    /// Decides whether _godData or _petData feeds the panels and which star limit the index
    /// wrapping uses.
    /// </summary>
    private bool _isGod;

    /// <summary>
    /// Overriding with an empty body means the base page's Update logic does not run for this page.
    /// </summary>
    protected override void Update()
    {
    }

    public override void OnClose()
    {
        // The cancel sound plays before the base class closes the page.
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }

    public void SetGodData(GodSerializedData godData)
    {
        _isGod = true;
        _godData = godData;
        currentIndex = godData.starData.Id + 1;

        // Dots 0 through god_star_limit are shown and put in the grid, and the rest are moved
        // under this page so Reposition lays out only the shown ones. With a limit of 4, five dots
        // show, one for each index from 1 to 5.
        for (int i = 0; i < points.Length; i++)
        {
            points[i].gameObject.SetActive(i <= ServerSettingManager.SharedManager.god_star_limit);

            if (i <= ServerSettingManager.SharedManager.god_star_limit)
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

    public void SetPetData(PetSerializedData_v2 petData)
    {
        _isGod = false;
        _petData = petData;
        if (petData != null && petData.starData != null) {
            currentIndex = petData.starData.ID + 1;
        } else {
            // Without star data the index starts at 0, which matches no dot, so none is lit. Its
            // neighbours come out as the last index (GetPreIndex wraps) and 1.
            currentIndex = 0;
        }

        for (int i = 0; i < points.Length; i++)
        {
            points[i].gameObject.SetActive(i <= ServerSettingManager.SharedManager.pet_star_limit);

            if (i <= ServerSettingManager.SharedManager.pet_star_limit)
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
        if (_isGod)
        {
            currentSkillDetail.SetSkillData(_godData, currentIndex);
            // With getOnly true the neighbours are only computed, and currentIndex stays as it is.
            preSkillDetail.SetSkillData(_godData, GetPreIndex(currentIndex, true));
            nextSkillDetail.SetSkillData(_godData, GetNextIndex(currentIndex, true));
        }
        else
        {
            currentSkillDetail.SetSkillData(_petData, currentIndex);
            preSkillDetail.SetSkillData(_petData, GetPreIndex(currentIndex, true));
            nextSkillDetail.SetSkillData(_petData, GetNextIndex(currentIndex, true));
        }

        preLabel.text = GetPreIndex(currentIndex, true).ToString();
        nextLabel.text = GetNextIndex(currentIndex, true).ToString();

        UpdatePoints(currentIndex);
    }

    public void UpdatePoints(int currentIndex)
    {
        for (int i = 0; i < points.Length; i++)
        {
            // Dot i stands for index i+1, so index 1 lights the first dot.
            points[i].spriteName = (i + 1) == currentIndex ? "Dot_On" : "Dot_Off";
        }
    }

    /// <summary>
    /// 重置面板位置
    /// </summary>
    /// <param name="isNext"></param>
    public void ResetPosition(bool isNext)
    {
        var tmpPointer = currentSkillDetail;
        var tmpPre = preSkillDetail;
        var tmpNext = nextSkillDetail;

        // On next, the panel that waited at +640 and has just slid into view becomes current, the
        // old current takes the left slot, and the old previous panel is reused as the new next.
        // Going back mirrors this.
        if (isNext)
        {
            currentSkillDetail = tmpNext;
            preSkillDetail = tmpPointer;
            nextSkillDetail = tmpPre;
        }
        else
        {
            currentSkillDetail = tmpPre;
            preSkillDetail = tmpNext;
            nextSkillDetail = tmpPointer;
        }

        currentSkillDetail.transform.localPosition = new Vector3(0, 74, 0);
        preSkillDetail.transform.localPosition = new Vector3(-640, 74, 0);
        nextSkillDetail.transform.localPosition = new Vector3(640, 74, 0);

        // swapArea returns to 0 at the same moment the panels move to their slots, so the new
        // current panel stays in place on screen without a jump.
        swapArea.transform.localPosition = Vector3.zero;
    }


    public int GetPreIndex(int currentIndex, bool getOnly = false)
    {
        // Below 1 the index wraps to the star limit plus one; with a limit of 4, index 1 goes to
        // 5.
        currentIndex--;
        if (currentIndex < 1)
        {
            currentIndex = (_isGod ? ServerSettingManager.SharedManager.god_star_limit : ServerSettingManager.SharedManager.pet_star_limit) + 1;
        }

        if (!getOnly) this.currentIndex = currentIndex;
        return currentIndex;
    }

    public int GetNextIndex(int currentIndex, bool getOnly = false)
    {
        // Above the star limit plus one the index wraps to 1; with a limit of 4, index 5 goes to
        // 1.
        currentIndex++;
        if (currentIndex > (_isGod ? ServerSettingManager.SharedManager.god_star_limit : ServerSettingManager.SharedManager.pet_star_limit) + 1)
        {
            currentIndex = 1;
        }

        if (!getOnly) this.currentIndex = currentIndex;
        return currentIndex;
    }


    public void moveToPreTeam()
    {
        // Moving the area right by 640 brings the previous panel, parked at -640, into view.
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

        // p starts from how far swapArea already is between from and to, and tm is the matching
        // time on a 0.3 second scale, so a full slide takes 0.3 seconds. Each frame adds real
        // elapsed time. For example, at 0.15 s p is 0.5, and a next move sits at x -320.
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
            // With getOnly false, this call also stores the new index in the field.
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
