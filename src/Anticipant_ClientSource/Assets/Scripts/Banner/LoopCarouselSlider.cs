using System.Collections.Generic;
using UnityEngine;

// A banner slider over any items: Setup copies cellPrefab once per item into the grid of the scroll view and fills each
// cell through the callback; OnCenterUpdate centers the current cell.
public class LoopCarouselSlider : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject cellPrefab;
    public float ScrollForce;

    private List<GameObject> _cells = new List<GameObject>();
    private int _current;

    // Puts the scroll view at the position, its clip area following as a drag would.
    public void ReSet(Vector3 position)
    {
        Vector3 moved = position - scrollView.transform.localPosition;
        scrollView.transform.localPosition = position;
        scrollView.panel.clipOffset -= new Vector2(moved.x, moved.y);
    }

    public void Setup(List<object> dataList, UIScrollModule.OnCellUpdate onCellUpdate)
    {
        foreach (GameObject cell in _cells)
        {
            cell.SetActive(false);
            Destroy(cell);
        }
        _cells.Clear();
        foreach (object data in dataList)
        {
            GameObject cell = NGUITools.AddChild(grid.gameObject, cellPrefab);
            _cells.Add(cell);
            onCellUpdate(cell, data);
        }
        grid.Reposition();
        _current = 0;
    }

    public void OnCenterUpdate()
    {
        if (_cells.Count == 0) return;
        _current = Mathf.Clamp(_current, 0, _cells.Count - 1);
        UICenterOnChild center = grid.GetComponent<UICenterOnChild>();
        if (center != null) center.CenterOn(_cells[_current].transform);
    }
}
