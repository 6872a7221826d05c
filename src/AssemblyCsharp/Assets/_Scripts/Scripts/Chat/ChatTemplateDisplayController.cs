/*
 * Builds paged grids of preset-message and emoji buttons once at Start, and lets the player change
 * page with arrow buttons or by dragging. Preset messages are split six per page. Outside battle
 * mode, emojis go 24 per page; in battle mode, all emojis share one vertical grid. showTemplate
 * picks which container is visible and resets to page zero, while nextPage and prePage move
 * currentPageID and run moveTo to center and enlarge that page. A click on any cell reaches
 * OnSendMessage with that cell's text through cellClicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ChatTemplateDisplayController : MonoBehaviour {

	public enum TemplateMode{
		PresetMsg,
		Emoji,
	}

	private const int pageTemplateCount = 6;

	public delegate void SendTemplateDelegate(string msg);
	/// <summary>
	/// Set by the owner; while it is null, clicking a cell sends nothing.
	/// </summary>
	public SendTemplateDelegate OnSendMessage;

	protected TemplateMode mode;

	/// <summary>
	/// Must be set before Start, because getTemplate uses it to choose the layout. In battle mode
	/// both containers stay visible and paging uses the preset-message page count.
	/// </summary>
	public bool isBattleMode;

	[SerializeField]
	private UIWidget 	container;
	[SerializeField]
	private UIWidget	emojiContainer;
	public	UIWidget	bottom;
	[SerializeField]
	private GameObject	btn_next;
	[SerializeField]
	private GameObject	btn_pre;
	[SerializeField]
	protected	List<UIGrid>	gridList;
	
	[SerializeField]
	protected	List<UIGrid>	emojiGridList;
	[SerializeField]
	private  	UIScrollView	battleEmojiScrollView;
	[SerializeField]
	private 	UIScrollView	presetMsgScrollView;
	[SerializeField]
	private		UIScrollView	normalEmojiScrollView;

	[SerializeField]
	private 	UICenterOnChild	msgScrollGrid;
	[SerializeField]
	private 	UICenterOnChild	emojiScrollGrid;

	[SerializeField]
	private 	GameObject		ChartTamplateButtonPrefab;
	[SerializeField]
	private 	GameObject		EmojiTamplateButtonPrefab;

	[SerializeField]
	private 	UILabel			lb_templateAlert;

	public 	UIAtlas				emojiAtlas;
	
	/// <summary>
	/// Page counts grow as getTemplate builds grids and stay 0 before it runs; currentPageID
	/// indexes gridList or emojiGridList depending on mode.
	/// </summary>
	private int						pageCount;
	private int						pageCountEmoji;
	private int						pageTemplateCountEmoji = 24;
	private int						currentPageID;

	protected	List<ChatTemplateDisplayButton>	chatCellList 	= new List<ChatTemplateDisplayButton>();
	protected 	List<ChatTemplateDisplayButton>	emojiCellList	= new List<ChatTemplateDisplayButton>();
	
	private Vector3 scaleBig 	= Vector3.one;
	/// <summary>
	/// Scale for pages that are not centered; the centered page gets scaleBig.
	/// </summary>
	private Vector3 scaleSmall 	= new Vector3(0.8f, 0.8f, 0.6f);

	// Use this for initialization
	void Start () {
	
		getTemplate();
	}
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Outside battle mode only the chosen container is shown, hidden by alpha rather than
	/// deactivated, so its cells stay alive. The alert label shows only with preset messages.
	/// </summary>
	public void showTemplate(TemplateMode mode)
	{
		this.mode = mode;
		currentPageID = 0;
		
		if(!isBattleMode){
			if (mode == TemplateMode.Emoji) {				
				emojiContainer.alpha	= 1f;
				lb_templateAlert.gameObject.SetActive(false);
				container.alpha 		= 0f;
			} else if (mode == TemplateMode.PresetMsg) {
				emojiContainer.alpha	= 0f;
				lb_templateAlert.gameObject.SetActive(true);
				container.alpha 		= 1f;
			}
		}
		else{
			emojiContainer.alpha	= 1f;
			container.alpha 		= 1f;
		}

		updateBtn();
	}

	/// <summary>
	/// Shows the arrows by alpha. The previous arrow shows on any page but 0, and the next arrow
	/// shows while a later page exists. With 3 pages, page 0 shows only the next arrow and page 2
	/// only the previous one. With 0 pages, count - 1 is -1, so the next arrow stays hidden.
	/// </summary>
	public void updateBtn()
	{

		int count = 0;

		if(!isBattleMode) {
			if (mode == TemplateMode.Emoji) {
				count = pageCountEmoji;
			} else if (mode == TemplateMode.PresetMsg) {
				count = pageCount;
			}
		}else{
			count = pageCount;
		}
		
		if (currentPageID != 0) {
			btn_pre.GetComponent<UIWidget>().alpha = 1f;
		} else {
			btn_pre.GetComponent<UIWidget>().alpha = 0f;
		}
		
		if (currentPageID < count - 1) {
			btn_next.GetComponent<UIWidget>().alpha = 1f;
		} else {
			btn_next.GetComponent<UIWidget>().alpha = 0f;				
		}
	}

	/// <summary>
	/// Runs once from Start; a second call would add another set of grids and cells and double both
	/// page counts. int.Parse throws if the localized count is not a number.
	/// </summary>
	private void getTemplate()
	{
		container.alpha 		= 0f;
		emojiContainer.alpha 	= 0f;
		
		int cellCount 	= int.Parse(Localization.Get("chat_template_count"));
		int gridNum	 	= (int)Mathf.Ceil((float)cellCount / 6);
		
		//初始化固定常用語Grid
		msgScrollGrid.onCenter = new UICenterOnChild.OnCenterCallback(updateByCenterOnChird);
		
		int gridCount = 0;
		UIGrid grid = null;


		// Every sixth index opens a new page, placed one container width to the right of the last.
		// With 14 templates, pages start at i = 0, 6 and 12, giving pageCount 3, and the last page
		// holds two cells.
		for (int i=0; i<cellCount; i++) {
			if(i % 6 == 0)
			{
				grid = NGUITools.AddChild<UIGrid>(msgScrollGrid.gameObject);
				grid.name = "Grid " + gridCount.ToString();

				if(!isBattleMode){
					grid.transform.localPosition = new Vector3((gridCount * container.width),0, -70);
				}else{
					// In battle mode, the page is raised by half the emoji container height.
					grid.transform.localPosition = new Vector3((gridCount * container.width), emojiContainer.height/2,-70);
				}
				grid.transform.localScale = Vector3.one;
				grid.arrangement = UIGrid.Arrangement.Horizontal;
				grid.cellHeight = 70f;
				grid.cellWidth = 281f;
				grid.maxPerLine = 2;
				grid.sorting = UIGrid.Sorting.Alphabetic;
				grid.pivot = UIWidget.Pivot.Center;
				gridList.Add(grid);
				gridCount ++;
				pageCount ++;
			}

			GameObject cellObj = Instantiate(ChartTamplateButtonPrefab) as GameObject;
			ChatTemplateDisplayButton cell = cellObj.GetComponent<ChatTemplateDisplayButton>();
			
			// An instance without the button component is not added, so chatCellList can hold
			// fewer than cellCount cells.
			if(cell != null)
			{
				cell.transform.parent = grid.transform;
				Vector3 cellPos = cell.transform.localPosition;
				cellPos.z = -1f;
				cell.transform.localPosition = cellPos;
				cell.transform.localScale = Vector3.one;
				// The template ID is the loop index, which ties cell i to saved key i and
				// localization key i.
				cell.setTemplateID(i, cellClicked, TemplateMode.PresetMsg);
				cell.name = "TemplateCell " + i.ToString("D2");
				
				chatCellList.Add(cell);
			}
		}
		
		// The outer grid lays out the pages first, then each page lays out its own cells.
		msgScrollGrid.GetComponent<UIGrid>().Reposition();
		presetMsgScrollView.ResetScrollView();
		
		foreach(UIGrid g in gridList) 
		{
			g.Reposition();
		}
		
		//初始化Emojy常用語Grid
		cellCount = emojiAtlas.spriteList.Count;
		// Rounds the sprite count up to whole pages of 24. For example, 50 sprites give 3 pages
		// and 72 slots, and the last 22 slots are built inactive.
		int gridNumEmoji = (int)Mathf.Ceil ((float)cellCount / pageTemplateCountEmoji) * pageTemplateCountEmoji;
		gridCount =0;
		grid = null;


		if (!isBattleMode) {

			gridNum = (int)Mathf.Ceil ((float)cellCount / pageTemplateCountEmoji);

			for (int i = 0; i < gridNumEmoji; i++) {
				if (i % pageTemplateCountEmoji == 0) {					
					grid = NGUITools.AddChild<UIGrid> (emojiScrollGrid.gameObject);
					grid.name = "Grid " + gridCount.ToString ();
					grid.transform.localPosition = new Vector3 ((gridCount * emojiContainer.width), 0, -70);
					grid.transform.localScale = Vector3.one;
					grid.arrangement = UIGrid.Arrangement.Horizontal;
					grid.cellHeight = 80f;
					grid.cellWidth = 80f;
					grid.maxPerLine = 8;
					grid.sorting = UIGrid.Sorting.Alphabetic;
					grid.pivot = UIWidget.Pivot.Center;
					emojiGridList.Add (grid);
					gridCount ++;
					pageCountEmoji ++;
				}
				
				GameObject cellObj = Instantiate (EmojiTamplateButtonPrefab) as GameObject;
				ChatTemplateDisplayButton cell = cellObj.GetComponent<ChatTemplateDisplayButton> ();
				
				if (cell != null) {					
					cell.transform.parent = grid.transform;
					Vector3 cellPos = cell.transform.localPosition;
					cellPos.z = -1f;
					cell.transform.localPosition = cellPos;
					cell.transform.localScale = Vector3.one;
					
					// Slots past the last sprite are kept as inactive filler, so every page has 24
					// children.
					if (i < cellCount) {
						cell.gameObject.SetActive (true);
						string spriteName = emojiAtlas.spriteList [i].name;
						cell.SetEmoji (spriteName, cellClicked);
					} else {					
						cell.gameObject.SetActive (false);
					}
					
					cell.name = "EmojiTemplateCell " + i.ToString ("D2");					
					emojiCellList.Add (cell);
				}
			}

		}else{

			// Battle mode puts every emoji into one single-column vertical grid under the battle
			// scroll view, which counts as one emoji page.
			grid = NGUITools.AddChild<UIGrid>(battleEmojiScrollView.gameObject);
			grid.name = "Grid " + gridCount.ToString();
			grid.transform.localPosition = new Vector3(0,0, -70);
			grid.transform.localScale = Vector3.one;
			grid.arrangement = UIGrid.Arrangement.Vertical;
			grid.cellHeight = 80f;
			grid.cellWidth = 80f;
			grid.maxPerLine = 1;
			grid.sorting = UIGrid.Sorting.Alphabetic;
			grid.pivot = UIWidget.Pivot.Center;
			emojiGridList.Add(grid);
			gridCount ++;
			pageCountEmoji ++;

			for (int i = 0; i < cellCount; i++) {
				
				GameObject cellObj = Instantiate (EmojiTamplateButtonPrefab) as GameObject;
				ChatTemplateDisplayButton cell = cellObj.GetComponent<ChatTemplateDisplayButton> ();
				
				if (cell != null) {					
					cell.transform.parent = grid.transform;
					Vector3 cellPos = cell.transform.localPosition;
					cellPos.z = -1f;
					cell.transform.localPosition = cellPos;
					cell.transform.localScale = Vector3.one;
					
					string spriteName = emojiAtlas.spriteList [i].name;
					cell.SetEmoji (spriteName, cellClicked);
					cell.name = "EmojiTemplateCell " + i.ToString ("D2");					
					emojiCellList.Add (cell);
				}
			}
		
		}

		foreach(UIGrid g in emojiGridList)
		{
			g.Reposition();
		}
		
		if (battleEmojiScrollView != null) {
			battleEmojiScrollView.ResetPosition ();
		}
		
		// mode still holds its default PresetMsg here, so this centers the first preset-message
		// page and sets the first scales and arrows.
		StartCoroutine(moveTo());
	}	

	public void cellClicked(ChatTemplateDisplayButton sender)
	{		
		SoundManger.PlaySound (SoundManger.SoundEffectType.None);
		Utility.Trace("**** I Say: " + sender.Text);
		if(OnSendMessage != null){			
			OnSendMessage(sender.Text);
		}		
	}

	/// <summary>
	/// The page limit follows moveTo's choice of list: battle mode or preset messages use
	/// pageCount, and other cases use pageCountEmoji.
	/// </summary>
	public void nextPage()
	{
		if (currentPageID >= ((isBattleMode || mode == TemplateMode.PresetMsg) ? pageCount : pageCountEmoji) - 1) return;
		currentPageID ++;
		StartCoroutine(moveTo());
	}
	
	public void prePage()
	{
		if (currentPageID <= 0) return;
		currentPageID --;
		StartCoroutine(moveTo());
	}

	/// <summary>
	/// Called by msgScrollGrid when a drag settles. The grid matching centeredObject becomes
	/// currentPageID and returns to full size, while the others shrink. If no grid matches,
	/// currentPageID stays as it was and every page shrinks.
	/// </summary>
	private void updateByCenterOnChird(GameObject centeredObject)
	{

		GameObject targetGameObject = null;
		List<UIGrid> targetGridLsit = null;

		if(!isBattleMode || mode == TemplateMode.PresetMsg){
			targetGameObject = this.container.gameObject;
			targetGridLsit = gridList;
		}else if(mode == TemplateMode.Emoji){
			targetGameObject = this.emojiContainer.gameObject;
			targetGridLsit = emojiGridList;
		}	

		for (int i = 0; i < targetGridLsit.Count; i++) {			
			Vector3 scale;
			if (centeredObject == targetGridLsit[i].gameObject) {
				currentPageID = i;
				scale = scaleBig;
			} else {				
				scale = scaleSmall;
			}			
			CommonMethod.scaleTo(targetGridLsit[i].gameObject, scale, 0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
		}
		
		updateBtn();		
	}
	
	/// <summary>
	/// Turns off the arrow colliders for the 0.15 s scale tween, so extra taps cannot start
	/// overlapping moves. The page is centered by whichever centering component owns the chosen
	/// list, and the arrows are refreshed once the colliders are back on.
	/// </summary>
	private IEnumerator moveTo()
	{
		btn_next.GetComponent<BoxCollider>().enabled = false;
		btn_pre.GetComponent<BoxCollider>().enabled  = false;

		GameObject targetGameObject = null;
		List<UIGrid> targetGridLsit = null;

		if(isBattleMode || mode == TemplateMode.PresetMsg){
			targetGameObject = this.container.gameObject;
			targetGridLsit = gridList;
		}else if(mode == TemplateMode.Emoji){
			targetGameObject = this.emojiContainer.gameObject;
			targetGridLsit = emojiGridList;
		}

		(targetGridLsit == gridList ? msgScrollGrid : emojiScrollGrid).CenterOn(targetGridLsit[currentPageID].transform);
		
		for(int i =0; i < targetGridLsit.Count; i++)
		{							
			UIGrid _grid = targetGridLsit[i];

			if(i == currentPageID){
				CommonMethod.scaleTo(_grid.gameObject, scaleBig,   0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
			}else{					
				CommonMethod.scaleTo(_grid.gameObject, scaleSmall, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
			}
		}
		
		yield return new WaitForSeconds(0.15f);
		
		btn_next.GetComponent<BoxCollider>().enabled = true;
		btn_pre.GetComponent<BoxCollider>().enabled  = true;
		
		updateBtn();
	}


}
