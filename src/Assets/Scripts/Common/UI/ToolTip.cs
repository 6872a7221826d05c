/*
 * Shows one shared NGUI tooltip above a widget. The static showToolTip creates or reuses the
 * instance, fills its labels and starts resetTip, which sizes and places the panel once the frame
 * ends and then runs openAnimation. Update hides the tip once Time.time reaches autoHide.
 * hiddenToolTip runs closeAnimation, which destroys the object and clears the shared reference, so
 * the next showToolTip builds a new one.
 */
using System.Collections;
using UnityEngine;

public class ToolTip : MonoBehaviour
{
	protected const int defaultHeight = 150;
	protected const int defaultScreenOffect = 20;
	protected const int defaultTipOffect = 5;
    [SerializeField]
	private UISprite background;
	public UILabel lb_title, lb_qty, lb_message;

	public int defaultWidth = 410;
	public UIWidget toolTipWidget;
	protected float popupDelay = 1f;
	private UIRoot mRoot;
	protected Vector3 holderPos = Vector3.zero;
	protected UIWidget holder;
	protected int holderWidth = 100;
	protected int holderHeight = 100;
	protected UICamera.MouseOrTouch currentTouch;
	public bool isFading = false;
	public bool isShown = false;
	public float showStamp = 0;
	public float autoHide = 0;
	/// <summary>
	/// Single instance reused across calls; it is null until the first showToolTip and null again
	/// after hiddenToolTip.
	/// </summary>
	public static ToolTip sharedToolTip = null;

	void Awake ()
	{
    }

	void Start ()
	{
		if (mRoot == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(holder.transform.parent);
		}

        StartCoroutine(resetTip());
    }

	void Update ()
	{
		if(isShown && !isFading)
		{
			// showToolTip sets autoHide to PositiveInfinity, so this only fires after AutoHidden
			// has set a finite time.
			if(Time.time.CompareTo(autoHide) >= 0)
			{
				hiddenToolTip();
			}
		}
	}

	protected IEnumerator resetTip()
	{
        // Waiting until the end of the frame lets the labels report heights for the text just
        // assigned.
        yield return new WaitForEndOfFrame();

        // Example: with a title 30 high, a message 40 high and no quantity, the height is 30+40+60
        // = 130 and the message y is 65-60 = 5.
        int messageOffset = string.IsNullOrEmpty(lb_qty.text) ? 60 : 98;
		toolTipWidget.height = this.lb_title.height + this.lb_message.height + messageOffset;
		lb_message.transform.localPosition = new Vector3(0, toolTipWidget.height/2 - messageOffset);

		holderWidth = holder.width;
		holderHeight = holder.height;

		Transform holderT = holder.transform;
        Vector3 tipPos = Vector3.zero;

		// Raises the tip above the holder by half their combined heights, scaled by 1/568 before
		// being added to a world position.
		transform.position = holderT.position + new Vector3(0, (toolTipWidget.height + holder.height)/2f/568f, 0);
        // Keeps the tip within ±300 in local x. With width 410, an x of 150 gives 150+205 > 300,
        // so x is moved to 95.
        if (transform.localPosition.x + toolTipWidget.width / 2f > 300f)
        {
            transform.localPosition = new Vector3(
                300f - toolTipWidget.width / 2f, transform.localPosition.y, transform.localPosition.z);
        }
        else if (transform.localPosition.x - toolTipWidget.width / 2f < -300f)
        {
            transform.localPosition = new Vector3(
                -300f + toolTipWidget.width / 2f, transform.localPosition.y, transform.localPosition.z);
        }       

        // If the top edge would pass 540, the tip is placed the same distance below the holder
        // instead.
        if (transform.localPosition.y + toolTipWidget.height / 2f > 540f)
        {
            transform.position = new Vector3(
                transform.position.x, holderT.position.y - (toolTipWidget.height + holder.height) / 2f / 568f, transform.position.z);
        }    

        yield return StartCoroutine(openAnimation());
	}

	public static ToolTip showToolTip(UIWidget holder, UICamera.MouseOrTouch currentTouch, string title = "", int qty = -1, string msg = "", int width = 410)
	{
		if (sharedToolTip == null)
		{
		    GameObject go = Resources.Load("Prefabs/Common/ToolTipPanel") as GameObject;
		    go = NGUITools.AddChild (UICamera.currentCamera.gameObject, go);
			sharedToolTip = go.GetComponent<ToolTip>();
		}

		sharedToolTip.currentTouch = currentTouch;
		// Parked off screen until resetTip has positioned it.
		sharedToolTip.transform.localPosition = new Vector3(-3000, -3000, 0);

		sharedToolTip.toolTipWidget.width = sharedToolTip.defaultWidth;
		sharedToolTip.lb_message.text = msg;
        sharedToolTip.lb_title.text = title;
        // A qty of -1 means no quantity. The empty lb_qty then selects the smaller offset in
        // resetTip.
        if (qty != -1)
            sharedToolTip.lb_qty.text = string.Format (Localization.Get ("reward_qty_format"), qty);
        else
			sharedToolTip.lb_qty.text = string.Empty;
		sharedToolTip.holder = holder;
		sharedToolTip.showStamp = Time.time;
		sharedToolTip.autoHide = float.PositiveInfinity;
		sharedToolTip.StartCoroutine(sharedToolTip.resetTip());
		
		return sharedToolTip;
	}

	public static void hiddenToolTip()
	{
		if(sharedToolTip != null)
		{
			// Stopping coroutines cancels a pending resetTip or openAnimation, so neither can set
			// isShown after the close.
			sharedToolTip.StopAllCoroutines();
			sharedToolTip.StartCoroutine(sharedToolTip.closeAnimation());
		}
	}

	protected IEnumerator openAnimation()
	{
		isFading = true;
		// isFading stays true during this 0.4 s wait, which stops Update from auto-hiding.
		yield return new WaitForSeconds(0.4f);
		CommonMethod.faldInOut(toolTipWidget.gameObject, 1f, 0.15f, 0.0f );
		isShown = true;
		isFading = false;
    }

	protected IEnumerator closeAnimation()
	{
		isFading = true;
		CommonMethod.faldInOut(toolTipWidget.gameObject, 0.0f, 0.15f, 0.0f );
		isShown = false;
		isFading = false;
		// The shared reference is cleared along with the object, so the next showToolTip
		// instantiates the prefab again.
		Destroy((sharedToolTip).gameObject);
		sharedToolTip = null;
		yield break;
	}

    public void AutoHidden(float after = 1f)
    {
		// The time is measured in seconds from now, and Update hides the tip once Time.time
		// reaches it.
		autoHide = Time.time + after;
    }
}
