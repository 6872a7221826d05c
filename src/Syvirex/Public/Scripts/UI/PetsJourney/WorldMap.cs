/*
 * Page for the world map of chapters. On appearing it fades the map in and sets each area's name
 * tag from the player's current chapter. It shows the leader pet cursor after a quarter second and
 * may start a tutorial finger; on leaving it hides the cursor, cancels pending invokes and unloads
 * the map texture. A chapter tap zooms toward that chapter with position and scale tweens while
 * fading the map out, then loads the chapter map, and isZooming blocks further taps until then.
 * SetMapOpenProgress picks the last open chapter and places the cursor on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class WorldMap : PageControllerBase
{
    private GameObject _chapterMapPrefab;
    private GameObject _currentStageCursorObj;
    [SerializeField]
    private GameObject _blackMaskObj;
    [SerializeField]
    private TweenPosition _moveToTween;
    [SerializeField]
    private TweenScale _scaleToTween;

    /* Properties */
    public int lastMap;
    public bool isZooming;
    public UIWidget world1;
    public ImageFromFile worldLoader;
    public List<WorldMapArea> MapBtns = new List<WorldMapArea>();

    public override void pageSignature()
    {
        signature = PageSignature.WorldMap;
    }

    public override IEnumerator willAppear()
    {
        // The map starts invisible while its texture loads, and didAppear fades it in.
        world1.alpha = 0;
        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
        worldLoader.LoadTex();
        return base.willAppear();
    }

    public override void didAppear()
    {
        base.didAppear();

        // Each area compares this id with its own chapterId to choose its shown or hidden name.
        int finished = MainGameController.RunningGame.playerInfo.MetaNode["current_chapter_id"].AsInt;
        foreach (var x in MapBtns)
        {
            x.ShowNameTag(finished);
        }

        world1.alpha = 0;
        TweenAlpha.Begin(world1.gameObject, 0.25f, 1f);
        isZooming = false;
        // The cursor appears once the 0.25 second fade-in ends; willDisappear's CancelInvoke drops
        // it if the page leaves first.
        Invoke("ShowCursor", 0.25f);

        tutorialCheck();
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(nextPage!=null, null);
        HideCursor();
        CancelInvoke();
    }

    public override void didDisappear()
    {
        base.didDisappear();
        worldLoader.Unload();
    }

    private void tutorialCheck()
    {
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DifficultModeIntro)
        {
            PagesManager pm = MainGameController.RunningGame.pageManager;
            // During the difficult mode tutorial step the finger is forced onto the first area, so
            // MapBtns must not be empty then.
            pm.TutorialControl.ShowFingerOnTarget(MapBtns[0].widget, TutorialManager.TutorialMode.Forcibly, delegate
            {
                pm.TutorialControl.Hide();
            }, false, null);
        }
    }

    private void ShowCursor()
    {
        if (_currentStageCursorObj != null)
        {
            _currentStageCursorObj.SetActive(true);
            Utility.ResetRenderOrder(_currentStageCursorObj, 5, true);
        }
    }

    private void HideCursor()
    {
        if (_currentStageCursorObj != null)
        {
            _currentStageCursorObj.SetActive(false);
        }
    }

    public void OnChapterTapped(GameObject sender)
    {
        if (!isZooming)
        {
            isZooming = true;
            // On this path isZooming is reset only when the page appears again in didAppear.
            StartCoroutine(zoomInWithAnimation(sender.name, delegate ()
            {
                MainSceneController.LoadChapterMap(sender.name, PagesManagerLayerMaskColor.Black);
            }));
        }
    }

    private void OnClick_Chapter(int i)
    {
        if (!isZooming)
        {
            // With Config.worldShowLastIfNotReach on, tapping past the last open chapter zooms to
            // the last open one instead, e.g. lastMap 1 and index 3 zooms to index 1.
            if(Config.worldShowLastIfNotReach && i> lastMap)
            {
                i = lastMap;
            }
            WorldMapArea e = MapBtns.At(i);
            if (e != null)
            {
                isZooming = true;
                StartCoroutine(ZoomToChapter(e));
            }
        }
    }

    public void OnClick_Chapter1()
    {
        OnClick_Chapter(0);
    }

    public void OnClick_Chapter2()
    {
        OnClick_Chapter(1);
    }

    public void OnClick_Chapter3()
    {
        OnClick_Chapter(2);
    }

    public void OnClick_Chapter4()
    {
        OnClick_Chapter(3);
    }

    public void OnClick_Chapter5()
    {
        OnClick_Chapter(4);
    }

    /// <summary>
    /// Plays both tweens forward for 0.6 seconds and fades the map over 0.25 seconds, waits out the
    /// tween time, then loads the chapter by the area's object name, which WorldMapArea sets to its
    /// chapterId. isZooming is cleared at the end, also when map is null.
    /// </summary>
    public IEnumerator ZoomToChapter(WorldMapArea map)
    {
        if (map != null)
        {
            float timeresult = 0.6f;
            _moveToTween.to = map.zoomPosition;
            _moveToTween.duration = timeresult;
            _moveToTween.PlayForward();
            _scaleToTween.to = map.zoomScale;
            _scaleToTween.duration = timeresult;
            _scaleToTween.PlayForward();

            TweenAlpha.Begin(world1.gameObject, 0.25f, 0f);

            yield return new WaitForSeconds(timeresult);

            MainSceneController.LoadChapterMap(map.name, PagesManagerLayerMaskColor.White);
        }
        isZooming = false;
    }

    /// <summary>
    /// Fixed targets exist only for chapters "1", "2" and "3"; any other id keeps position zero and
    /// scale one. The callback runs at 90% of the 0.6 second tween, after 0.54 seconds.
    /// </summary>
    private IEnumerator zoomInWithAnimation(string chapterId, EventDelegate.Callback callback)
    {
        HideCursor();

        float timeresult = 0.6f;
        Vector3 toPostion = Vector3.zero;
        Vector3 toScale = Vector3.one;
        float scaleTo = 2.9529f;
        if (chapterId == "1")
        {
            toPostion = new Vector3(-278, 998, 0);
            toScale = new Vector3(scaleTo, scaleTo, scaleTo);
        }
        else if (chapterId == "2")
        {
            toPostion = new Vector3(-483, 322, 0);
            toScale = new Vector3(scaleTo, scaleTo, scaleTo);
        }
        else if(chapterId == "3")
        {
            toPostion = new Vector3(0, -268, 0);
            toScale = new Vector3(scaleTo, scaleTo, scaleTo);
        }

        _moveToTween.to = toPostion;
        _moveToTween.duration = timeresult;
        _moveToTween.enabled = true;
        _scaleToTween.to = toScale;
        _scaleToTween.duration = timeresult;
        _scaleToTween.enabled = true;

        TweenAlpha.Begin(world1.gameObject, 0.25f, 0f);

        yield return new WaitForSeconds(timeresult * 0.9f);

        if (callback!= null)
        {
            callback();
        }
    }

    /// <summary>
    /// lastMap ends as the highest index below both progress and the area count: progress 3 with 5
    /// areas gives 2, progress 9 gives 4, and progress 0 or less keeps 0.
    /// </summary>
    public void SetMapOpenProgress(int progress = 1)
    {
        lastMap = 0;
        for (int cac = 0; cac < MapBtns.Count; cac++)
        {
            if (cac < progress)
            {
                lastMap = cac;
            }
        }

        // The previous cursor is destroyed first, so at most one exists.
        if (_currentStageCursorObj != null)
        {
            Destroy(_currentStageCursorObj);
        }

        _currentStageCursorObj = InsTeamLeader();
        if (_currentStageCursorObj != null)
        {
            // The cursor sits 40 units above the last open area and stays hidden until ShowCursor;
            // MapBtns must not be empty here.
            _currentStageCursorObj.transform.parent = MapBtns[lastMap].gameObject.transform;
            _currentStageCursorObj.transform.localScale = Vector3.one;
            _currentStageCursorObj.transform.localPosition = new Vector2 ( 0f , 40f );
            _currentStageCursorObj.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the pet object only if CreatePetPanelObject runs its callback before returning;
    /// otherwise it returns null and no cursor is placed. The callback also starts the pet's idle
    /// animation.
    /// </summary>
    protected GameObject InsTeamLeader()
    {
        GameObject po = null;
        PlayerData Datalocal = MainGameController.RunningGame.playerInfo;
        if (Datalocal.LeaderPetData != null)
        {
            AssetsManager.CreatePetPanelObject(Datalocal.LeaderPetData, true, this.gameObject, delegate(PetPanel panel)
            {
                po = panel._petObject;
                Pet PetObj = panel.PetObj;
                PetObj.IdlePlay();
            });
        }

        return po;
    }
}
