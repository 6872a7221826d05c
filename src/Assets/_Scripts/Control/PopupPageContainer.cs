/*
 * Base for animated popups. Awake prepares a dimmed background, shrinks the board and restyles the
 * title and button labels. Start runs openPopup, which grows the board, fades the background to
 * 230/255 and then fades the content in. OnClose runs closePopup, which reverses this, unregisters
 * the popup from the page manager and calls onCloseDelegate. It then deactivates the object and
 * destroys it when destroyAfterClose is set. coOpen and coClose stop a second open or close
 * animation from starting while one is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupPageContainer : MonoBehaviour {

    public delegate void OnCloseDelegate();
    
    /// <summary>
    /// Called near the end of closePopup, after the page manager has removed this popup and before
    /// the object is deactivated.
    /// </summary>
    public OnCloseDelegate onCloseDelegate;

    public UILabel TitleLabel;
    public UIWidget ContentContainer;
    
    [SerializeField] protected UIWidget pageBoard;
    [SerializeField] protected UIWidget blackBG;

    /// <summary>
    /// Non-null while the matching animation runs; each coroutine sets its own field back to null
    /// when it finishes.
    /// </summary>
    private Coroutine coOpen = null;
    private Coroutine coClose = null;
    /// <summary>
    /// When false, closing only deactivates the object, so OpenPopup can show it again.
    /// </summary>
    public bool destroyAfterClose = true;
    /// <summary>
    /// Button backgrounds already restyled; resetStandardFonts skips any button whose sprite is
    /// listed here.
    /// </summary>
    public List<UISprite> popupBtnList = new List<UISprite>();

    #region Implementation of MonoBehaviour
    protected void Awake()
    {
        // The content starts invisible and is faded in by openPopup once the board has grown.
        ContentContainer.alpha = 0f;

        if (blackBG != null)
        {
            // The scene's background widget is replaced by a copy of the shared background prefab,
            // placed under the same parent at the origin with the same depth. The original is
            // hidden, and the field then points at the transparent copy.
            GameObject g = Instantiate(Resources.Load("Prefabs/Common/Control - Background")) as GameObject;
            g.transform.parent = blackBG.transform.parent;
            g.transform.localPosition = Vector3.zero;
            g.GetComponent<UIWidget>().depth = blackBG.depth;

            blackBG.gameObject.SetActive(false);

            blackBG = g.GetComponent<UIWidget>();
            blackBG.alpha = 0f;
        }

        if (pageBoard != null)
        {
            resetStandardFonts();

            // The board starts at 5% scale; openPopup sets its own starting scale before growing
            // it.
            pageBoard.transform.localScale = new Vector3(0.05f, 0.05f, 1);
        }
    }

    protected virtual void Start()
    {
        coOpen = StartCoroutine(openPopup());
    }

    protected virtual void Update()
    {

    }

    public void OpenPopup()
    {
        gameObject.SetActive(true);
        // Re-shows a popup that was only deactivated. If an opening is already running, the popup
        // is just reactivated.
        if (this.coOpen == null)
        {
            this.coOpen = StartCoroutine(openPopup());
        }

    }


    #endregion

    protected virtual void resetStandardFonts()
    {
        UILabel[] lbls = GetComponentsInChildren<UILabel>(true);
        foreach (UILabel lbl in lbls)
        {
            // The title gets an outlined white 25-point style and is moved to x 0, y -2, with any
            // anchor removed first so the new position is kept.
            if (lbl == TitleLabel)
            {
                lbl.applyGradient = false;
                lbl.effectStyle = UILabel.Effect.Outline8;
                lbl.effectDistance = new Vector2(2, 2);
                Color c = new Color();
                ColorUtility.TryParseHtmlString("#362E2BFF", out c);
                lbl.effectColor = c;
                lbl.fontSize = 25;
                lbl.color = Color.white;
                if (lbl.isAnchored)
                {
                    lbl.SetAnchor((Transform)null);
                    lbl.ResetAndUpdateAnchors();
                }
                Vector3 titleLoc = lbl.transform.localPosition;
                titleLoc.x = 0;
                titleLoc.y = -2;
                lbl.transform.localPosition = titleLoc;
            }
            else
            {
                Transform btnUI = lbl.transform.parent;

                // A label is treated as a button caption only when its parent has both a UISprite
                // and a UIEventTrigger, has no IgnorePopupStandard, is not under a TabBar, and has
                // not been styled yet.
                if (btnUI != null && btnUI.GetComponent<IgnorePopupStandard>() == null)
                {
                    UISprite btnBG = btnUI.GetComponent<UISprite>();
                    UIEventTrigger btnET = btnUI.GetComponent<UIEventTrigger>();
                    if (btnBG != null && btnET != null && btnUI.transform.parent.GetComponent<TabBar>() == null && 
                        !popupBtnList.Contains(btnBG))
                    {
						popupBtnList.Add(btnBG);
                        lbl.applyGradient = false;
                        lbl.effectStyle = UILabel.Effect.Outline8;
                        lbl.effectDistance = new Vector2(2, 2);
                        Color c = new Color();
                        ColorUtility.TryParseHtmlString("#362E2BFF", out c);
                        lbl.effectColor = c;
                        lbl.fontSize = 28;
                        ColorUtility.TryParseHtmlString("#FFFCDCFF", out c);
                        lbl.color = c;
                        lbl.spacingX = 5;
                        if (lbl.isAnchored)
                        {
                            lbl.SetAnchor((Transform)null);
                            lbl.ResetAndUpdateAnchors();
                        }
                        Vector3 lblLoc = lbl.transform.localPosition;
                        lblLoc.x = 0;
                        lblLoc.y = 0;
                        lbl.transform.localPosition = lblLoc;

                        UIWidget btnBGW = btnBG.GetComponent<UIWidget>();
                        if (btnBGW != null)
                        {
                            // Only unanchored button backgrounds are resized to the standard 220 ×
                            // 70.
                            if (!btnBGW.isAnchored)
                            {
                                btnBGW.width = 220;
                                btnBGW.height = 70;
                            }

                            float pageboardWidth = pageBoard.width;
                            float btn1X, btn2X;

                            // Two 220-wide buttons are spaced so the left, middle and right gaps
                            // are equal. Example: a board width of 700 gives an interval of (700 −
                            // 440)/3 ≈ 86.7, with slots at about −153.3 and +153.3.
                            float interval = (pageboardWidth - (220 * 2)) / 3;

                            btn1X = (-interval / 2) - (220 / 2);
                            btn2X = (interval / 2) + (220 / 2);

                            Vector3 btnBGWL = btnBGW.transform.position;

                            // The slot nearer to the button's x is written into the copied
                            // position, which the trace line prints.
                            if (Mathf.Abs(btnBGWL.x - btn1X) < Mathf.Abs(btnBGWL.x - btn2X))
                            {
                                btnBGWL.x = (btn1X);
                            }
                            else
                            {
                                btnBGWL.x = (btn2X);
                            }
                            Utility.Trace("***********[" + btnBGW.name + "] " + btnBGWL.ToString());
                            
                        }
                    }
                } 
            }
        }
    }

    public void Reorder(int order = 200)
    {
        // After ResetRenderOrder, the base depth is the panel's sortingOrder, raised to the parent
        // widget's depth when that is larger.
        Utility.ResetRenderOrder(this.gameObject, order, true);

        int parentOrder = this.gameObject.GetComponent<UIPanel>().sortingOrder;

        if (this.gameObject.transform.parent != null)
        {
            UIWidget parentWidget = this.gameObject.transform.parent.GetComponent<UIWidget>();
            if (parentWidget != null)
            {
                parentOrder = System.Math.Max(parentOrder, parentWidget.depth);
            }
        }
        this.gameObject.GetComponent<UIPanel>().depth = parentOrder;

        UIWidget[] widgets = this.gameObject.GetComponentsInChildren<UIWidget>(true);
        for (int i = 0, j = widgets.Length; i < j; i++)
        {
            UIWidget widget = widgets[i];
            // Child widgets are shifted by the base, so depth 5 with a base of 200 becomes 205. A
            // widget on an object named exactly "Control - Background" is set to the base itself.
            widget.depth = parentOrder + widget.depth;
            if (widget.gameObject.name == "Control - Background") { widget.depth = parentOrder;}
        }

        UIPanel[] panels = this.gameObject.GetComponentsInChildren<UIPanel>(true);
        for (int i = 0, j = panels.Length; i < j; i++)
        {
            UIPanel panel = panels[i];
            // Panels, including this one, get the base plus their index in the
            // GetComponentsInChildren result.
            panel.depth = parentOrder + i;
        }
    }

    

    public virtual void OnClose()
    {
        // Ignores further close requests while a close is running.
        if (coClose == null)
        {
            coClose = StartCoroutine(closePopup(destroyAfterClose));
        }
    }

    protected virtual IEnumerator openPopup()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);

        if (blackBG != null)
        {
            blackBG.alpha = 0f;
            CommonMethod.faldInOut(blackBG.gameObject, (230f / 255f), 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
        }

        if (pageBoard != null)
        {
            // Starts as a thin full-width strip (y scale 0.002), so the 0.18 s tween opens the
            // board vertically.
            pageBoard.transform.localScale = new Vector3(1f, (4f / 2000f), 0);
            CommonMethod.scaleTo(pageBoard.gameObject, Vector3.one, 0.18f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, new EventDelegate.Callback(OnTweenFinish));
        }
        yield return new WaitForSeconds(0.18f);

        ContentContainer.alpha = 0;
        CommonMethod.faldInOut(ContentContainer.gameObject, 1f, 0.1f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);

		// Cleared so that OpenPopup can start another opening later.
		coOpen =null;
    }
    
    protected virtual IEnumerator closePopup(bool destroy = true)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);

        // The content fades out first, then the board shrinks; the background fades only after the
        // 0.08 s wait.
        CommonMethod.faldInOut(ContentContainer.gameObject, 0, 0.05f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);

        if (pageBoard != null) 
        {
            CommonMethod.scaleTo(pageBoard.gameObject, new Vector3(0f, 0f, 1f), 0.08f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
        }
        yield return new WaitForSeconds(0.08f);

        if (blackBG != null)
        {
            CommonMethod.faldInOut(blackBG.gameObject, 0, 0.1f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
        }

        yield return new WaitForSeconds(0.1f);
        // A PetDetailPage_v2 ancestor is told to go back before the popup is unregistered.
        PetDetailPage_v2 petdetail = GetComponentInParent<PetDetailPage_v2>();
        if(petdetail!=null){
            petdetail.BackFromPagesBackButton();
        }
        MainGameController.RunningGame.pageManager.removePopupPage(this);

        if(onCloseDelegate != null)
        {
            onCloseDelegate();
        }
        this.gameObject.SetActive(false);
        // Cleared before a possible Destroy, so a popup that is kept alive can be closed again
        // after it reopens.
        coClose = null;

        if (destroy)
            Destroy(this.gameObject);
    }

#region tween callback
    /// <summary>
    /// Called when the opening scale tween ends; it does nothing here, and subclasses can override
    /// it.
    /// </summary>
    protected virtual void OnTweenFinish()
    {
        
    }

#endregion
}
