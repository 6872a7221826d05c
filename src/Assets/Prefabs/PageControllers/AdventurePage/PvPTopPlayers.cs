/*
 * Collapsible panel listing last season's top players. Awake detaches the grid's child rows into a
 * pool; SetUpTopPlayers reattaches and fills one row per JSON entry, up to 50, and hides the rest.
 * The expand button tweens the panel height between 204 and 520. When the tween ends,
 * OnPanelTweenAnimationFinished starts a short overshoot coroutine. _animationFinished blocks
 * clicks while animating, and _springAnimation stops the overshoot from restarting itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PvPTopPlayers : MonoBehaviour
{	
	private const int MAX_DISLAYED_PLAYERS = 50;
	private const int HEIGHT_WHEN_CLOSED = 204;
	private const int HEIGHT_WHEN_EXPANDED = 520;
	private const float ANIMATION_DURATION = 0.2f;
	
	[SerializeField] protected TweenHeight _TopPanelTween;
	[SerializeField] protected UIScrollView _scrollView;
	[SerializeField] protected UIGrid _grid;
	
	private bool _animationFinished = true;
	private bool _panelOpening;
	private bool _springAnimation;

	private List<Transform> _displayObjectList;
	
	public void SetUpTopPlayers(SimpleJSON.JSONArray nodeList)
	{
		int playerCount = nodeList.Count;
		
		// Every index up to MAX_DISLAYED_PLAYERS is read, so the grid must start with at least 50
		// child rows; rank is i + 1.
		for (int i = 0; i < MAX_DISLAYED_PLAYERS; i++) {
			if (playerCount > i) {
				PlayerData tData = new PlayerData (null);
				tData.SetPlayerInfo (nodeList [i]);
				_displayObjectList[i].gameObject.GetComponent<TopPlayerListEle>().SetupTopListElement (tData, i + 1);
				_displayObjectList[i].parent = _grid.transform;
				_displayObjectList[i].gameObject.SetActive(true);
			} else {
				_displayObjectList[i].gameObject.SetActive(false);
			}
		}
		
		RefreshList ();
	}
	
	void Awake()
	{
		_animationFinished = true;

		_displayObjectList = new List<Transform>();
		// Rows are unparented and hidden here; SetUpTopPlayers reparents only the rows it fills.
		foreach (Transform trans in _grid.GetChildList()) {
			trans.parent = null;
			trans.gameObject.SetActive(false);
			_displayObjectList.Add(trans);
		}
    }
	
	void Start ()
	{
		_scrollView.AddScrollRect();
		_scrollView.ScrollRectActivate = false;
		// An empty array hides every row until real data arrives.
		SetUpTopPlayers(new SimpleJSON.JSONArray());
		RefreshList();
	}
	
	// Update is called once per frame
	void Update ()
	{	
		
	}
	
	public void RefreshList()
	{
		_grid.Reposition ();
		_scrollView.ResetPosition ();
	}
	
	public void OnBtnExpandTopPanelClick()
	{
		if (_animationFinished) {
			
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );
			
			_animationFinished = false;
			
			_panelOpening = !_panelOpening;
			
			if (!_panelOpening) {
				// On collapse, the list scrolls back to the top first.
				_scrollView.ScrollBackToTop();
			}
			
			_TopPanelTween.from = _panelOpening ? HEIGHT_WHEN_CLOSED : HEIGHT_WHEN_EXPANDED;
			_TopPanelTween.to = _panelOpening ? HEIGHT_WHEN_EXPANDED : HEIGHT_WHEN_CLOSED;
			
			_TopPanelTween.ResetToBeginning ();
			// Scrolling stays off during the tween and is turned back on only after an opening
			// tween finishes.
			_scrollView.ScrollRectActivate = false;

			_TopPanelTween.duration = ANIMATION_DURATION;
			_TopPanelTween.PlayForward ();
		}
	}

	public void OnPanelTweenAnimationFinished()
	{
		// While _springAnimation is set, as when the final spring step calls back, nothing
		// happens, so the overshoot does not start again.
		if (!_springAnimation) {
			_animationFinished = true;
			
			if (_panelOpening) {
				_scrollView.ScrollRectActivate = true;
			}
			
			StartCoroutine (endOfTweenAnimation ());
		}
	}
	
	protected IEnumerator endOfTweenAnimation()
	{
		_springAnimation = true;
		float animationDuration = 0.1f;
		// Overshoot steps: opening goes to 522, 526, then 520; closing goes to 206, 210, then 204,
		// over 0.1 s, 0.05 s and 0.05 s.
		CommonMethod.expandTo(gameObject.GetComponent<UIWidget>(), _panelOpening ? HEIGHT_WHEN_EXPANDED+2 : HEIGHT_WHEN_CLOSED+2, animationDuration, 0, UITweener.Style.Once);
		yield return new WaitForSeconds(animationDuration);

		animationDuration = 0.05f;
		CommonMethod.expandTo(gameObject.GetComponent<UIWidget>(), _panelOpening ? HEIGHT_WHEN_EXPANDED+6 : HEIGHT_WHEN_CLOSED+6, animationDuration, 0, UITweener.Style.Once);
		yield return new WaitForSeconds(animationDuration);

		animationDuration = 0.05f;
		CommonMethod.expandTo(gameObject.GetComponent<UIWidget>(), _panelOpening ? HEIGHT_WHEN_EXPANDED : HEIGHT_WHEN_CLOSED, animationDuration, 0, UITweener.Style.Once, UITweener.Method.Linear, new EventDelegate.Callback(OnPanelTweenAnimationFinished));
		yield return new WaitForSeconds(animationDuration);
		_springAnimation = false;
		_animationFinished = true;
	}
}
