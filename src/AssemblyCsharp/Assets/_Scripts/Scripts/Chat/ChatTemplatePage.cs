/*
 * A settings page listing one editable cell per preset template, using the same localized count as
 * the template display. loading creates the cells under the grid and marks the last one. It then
 * lays them out and resets the scroll view a frame later, so the layout is in place before the
 * view measures it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatTemplatePage : PageControllerBase {
	
	public override void pageSignature ()
	{
		signature = PageSignature.ChatTamplatePage;
	}

	[SerializeField]
	private List<ChatTemplateEditCell>	cellList;
	[SerializeField]
	private GameObject	cellPerfab;

	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]	
	private UIGrid	_grid;

	// Use this for initialization
	void Start () {
		title = Localization.Get("ChatTemplateSettingTitle");
	}
	
	// Update is called once per frame
	void Update () {	
	}	

	protected override IEnumerator loading ()
	{		
		var cellCount = int.Parse(Localization.Get("chat_template_count"));
		
		for (int i=0; i<cellCount; i++) {

			GameObject cellObj = Instantiate(cellPerfab) as GameObject;			
			ChatTemplateEditCell cell = cellObj.GetComponent<ChatTemplateEditCell>();
			
			if(cell != null) {
				cell.transform.parent = _grid.transform;
				cell.transform.localScale = Vector3.one;
				cell.setTemplateID(i);
				cell.name = "TemplateCell " + i.ToString("D2");
				
				cellList.Add(cell);
			}

		}
		cellList.Last ().isLastCell = true;
		_grid.Reposition();
		// Waits a frame after Reposition, so ResetPosition sees the laid-out cells.
		yield return new WaitForEndOfFrame();
		_scrollView.ResetPosition ();
		yield return new WaitForEndOfFrame();
	}
}
